/*
 * Holds a user name and password and converts them to and from a small XML document whose root
 * element carries both as attributes. ToArray builds that document from a fixed root and saves it
 * to bytes, and the byte-array constructor parses such bytes back, so the two form a round trip.
 */
using System;
using System.Xml;
using System.IO;

namespace Ralrilor.Digest
{
    public class Autentification
    {
        const string _rootElement = "<AUTH></AUTH>";
        const string _userAttribute = "User";
        const string _passwordAttribute = "Password";
        string _User;
        public string User
        {
            get { return _User; }
            set { _User = value; }
        }
        string _Password;
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }
        /// <summary>
        /// Both attributes must be present on the root element; for a missing one the indexer
        /// returns null and reading its Value throws.
        /// </summary>
        public Autentification(Byte[] data)
        {
            MemoryStream stream = new MemoryStream(data);
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            User = doc.DocumentElement.Attributes[_userAttribute].Value;
            Password = doc.DocumentElement.Attributes[_passwordAttribute].Value;
        }
        public Autentification(string user, string password)
        {
            User = user;
            Password = password;
        }
        public byte[] ToArray()
        {
            MemoryStream stream = new MemoryStream();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(_rootElement);
            System.Xml.XmlElement root = doc.DocumentElement;
            root.SetAttribute(_userAttribute, User);
            root.SetAttribute(_passwordAttribute, Password);
            doc.Save(stream);
            return stream.ToArray();
        }
    }
}
