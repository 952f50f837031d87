/*
 * Wraps an arbitrary object, such as the Outlook objects used by the derived classes, and reaches
 * its members by name through Type.InvokeMember, so callers need no compile-time reference to its
 * type. Each call resolves the member at run time against the wrapped object's actual type. A
 * misspelled name or a wrong argument count shows up only as an exception from InvokeMember, which
 * propagates unchanged to the caller.
 */
using System;
using System.Reflection;

namespace Iveonik.Hubble
{
    public class LateBindingObject
    {
        /// <summary>
        /// Set only in the constructors and never reassigned, and every member call is dispatched
        /// against it.
        /// </summary>
        object _obj;
        public object GetObject()
        {
            return _obj;
        }

        public LateBindingObject(object obj)
        {
            _obj = obj;
        }

        public LateBindingObject(LateBindingObject obj)
        {
            // Shares the same underlying instance rather than copying it, which is how the typed
            // Outlook wrappers rebind an existing wrapper.
            _obj = obj._obj;

        }

        public void SetProperty(string sProperty, object oValue)
        {
            Type oType = _obj.GetType();
            object[] oParam = new object[1];
            oParam[0] = oValue;
            oType.InvokeMember(sProperty, BindingFlags.SetProperty, null, _obj, oParam);
        }

        /// <summary>
        /// Passes oValue as the argument of a parameterized property, which the Outlook wrappers
        /// use to read Item at a given position.
        /// </summary>
        public object GetProperty(string sProperty, object oValue)
        {
            Type oType = _obj.GetType();

            object[] oParam = new object[1];
            oParam[0] = oValue;
            return oType.InvokeMember(sProperty, BindingFlags.GetProperty, null, _obj, oParam);
        }

        public object GetProperty(string sProperty, object oValue1, object oValue2)
        {
            Type oType = _obj.GetType();

            object[] oParam = new object[2];
            oParam[0] = oValue1;
            oParam[1] = oValue2;
            return oType.InvokeMember(sProperty, BindingFlags.GetProperty, null, _obj, oParam);
        }

        public object GetProperty(string sProperty)
        {
            Type oType = _obj.GetType();

            // A null argument array reads a property that takes no arguments.
            return oType.InvokeMember(sProperty, BindingFlags.GetProperty, null, _obj, null);
        }

        public object InvokeMethod(string sProperty, object[] oParam)
        {
            Type oType = _obj.GetType();
            return oType.InvokeMember(sProperty, BindingFlags.InvokeMethod, null, _obj, oParam);
        }

        public object InvokeMethod(string sProperty, object oValue)
        {
            Type oType = _obj.GetType();

            object[] oParam = new object[1];
            oParam[0] = oValue;
            return oType.InvokeMember(sProperty, BindingFlags.InvokeMethod, null, _obj, oParam);
        }

    }
}
