/*
 * Keeps a back/forward history of items of type T in a linked list whose first node is the newest
 * entry, with a cursor node marking the item now shown. SetCurrentItem puts each newly visited
 * item at the head and moves the cursor there. Mouse-up on the two supplied elements moves the
 * cursor to an older (back) or newer (forward) node and raises GotoItem so the owner can show that
 * item. While GotoItem handlers run, the inProc flag makes SetCurrentItem ignore the item the
 * owner reports back, so moving through history adds no entry. After each change the list is
 * trimmed to the limit, and Dispose detaches the mouse handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;


namespace Iveonik.Hubble
{
    public sealed class History<T> : IDisposable where T : class
    {
        #region Delegates
        public delegate Image GetHistoryMenuImage(T item);
        public delegate string GetHistoryMenuText(T item);

        public event EventHandler<HistoryEventArgs<T>> GotoItem;
        #endregion

        #region Data

        private T _CurrentItem = null; // не нужно, но на всякий случай
        private readonly LinkedList<T> list;
        /// <summary>
        /// Cursor into list; null when the list is empty, after Clear, or after the shown item is
        /// removed, which disables both buttons.
        /// </summary>
        private LinkedListNode<T> current=null;
        private readonly UIElement  tssbBack =null;
        private readonly UIElement  tssbForward=null;
        private bool _AllowDuplicates=false;
        private bool _Enabled=false;
        private bool _NavigateToCurrent = false;

        /// <summary>
        /// True only while OnGotoItem raises GotoItem.
        /// </summary>
        private bool inProc = false;

        private readonly int limit = 0; 

        private GetHistoryMenuText _GetMenuText = null;

        private GetHistoryMenuImage _GetMenuImage = null;



        #endregion

        #region Public interface

        /// <summary>
        /// Either element may be null; that direction then has no mouse-up handler. History starts
        /// enabled.
        /// </summary>
        public History(UIElement back, UIElement forward,uint limitList)
        {
            list = new LinkedList<T>();
            tssbBack = back;
            tssbForward = forward;
            assignButton(back);
            assignButton(forward);
            this.limit = (int)limitList;
            this._Enabled = true;
        }


        public void SetNavigateToCurrent()
        {
            _NavigateToCurrent = true;
        }

        public void SetNavigateToCurrent(bool value)
        {
            _NavigateToCurrent = value;
        }

        /// <summary>
        /// Find returns the first node whose value equals item, so the cursor becomes null when the
        /// item is not in the list.
        /// </summary>
        public void SetCurrentNode(T item)
        {
            current = list.Find(item);
        }

        public bool AllowDuplicates
        {
            get { return _AllowDuplicates; }
            set { _AllowDuplicates = value; }
        }


        public bool Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        public GetHistoryMenuText MenuTexts
        {
            get { return _GetMenuText; }
            set { _GetMenuText = value; }
        }


        public GetHistoryMenuImage MenuImages
        {
            get { return _GetMenuImage; }
            set { _GetMenuImage = value; }
        }


        /// <summary>
        /// Returns the older entry with the same ToString text, or null. Null is also returned when
        /// disabled, while GotoItem is being raised, or for a null value, and in those cases
        /// nothing is added.
        /// </summary>
        public T SetCurrentItem(T value)
        {
            if (_Enabled)
            {
                _CurrentItem = value;
                if (!inProc)
                    if (_CurrentItem != null)
                        return addCurrentItem(value);
            }
            return null;
        }

        public void Clear()
        {
            _CurrentItem = null;
            current = null;
            list.Clear();

            enableButtons();
        }


        /// <summary>
        /// Removes only the first node equal to item; if it was the cursor, the cursor is cleared
        /// so back and forward stop working until the next visit.
        /// </summary>
        public void Remove(T item)
        {
            if (item != null)
            {
                if (current != null)
                    if (item.Equals(current.Value))
                        current = null;
                if (list.Contains(item))
                {
                    list.Remove(item);
                }
            }
            enableButtons();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// При вызове этой фунции сюда передается:
        /// 1) ссылка на url, который, предположительно,вот-вот загрузится
        /// 2) Страница в которую, предположительно, сейчас выполниться переход.
        /// </summary>
        /// <param name="item">ссылка на url или страница в которую выполниться переход</param>
        /// 
        private T addCurrentItem(T item)
        {
            // Необходимо следить, чтобы в списке небыло повторов (может быть повтор рядом стоящих 
            // нод (node.Value==node.Previous.Value))
            // AllowDuplicates 
            LinkedListNode<T> duplicateNode=null;
            T result = null;
            foreach (T listItem in list)
            {
                if (listItem.ToString() == item.ToString())
                {
                    result = listItem;
                    duplicateNode = list.Find(listItem);
                    break;
               }
            }
            if (!_AllowDuplicates)
                    if (duplicateNode!= null)
                        list.Remove(duplicateNode);
            list.AddFirst(item);
           
            current = list.First;
            limitList();
            enableButtons(); // сделано для обратной связи
            return result;
        }


        /// <summary>
        /// Удаляет лишние записи в списке посещения
        /// </summary>

        private void limitList()
        {

            // limit == 0 - безлимитный список
            // count - кол-во страниц перед данной (current.Next.Next.Next...)
            if (limit != 0 && list.Count > limit)
            {
                LinkedListNode<T> node = current.Next;
                int count = 0;
                while (node != null)
                {
                    count++;
                    if (count > limit)
                        list.RemoveLast();
                    node = node.Next;
                }
            }
        }


        private void assignButton(UIElement tssb)
        {
            if (tssb != null)
                tssb.MouseLeftButtonUp += new MouseButtonEventHandler(tssb_MouseLeftButtonUp);
        }


        private void tssb_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_NavigateToCurrent && current !=null)
            {
                OnGotoItem(current);
                limitList();
                enableButtons();
            }
            else
                if (CanNavigate(sender))
                {
                    // Because the newest item is first, back moves toward the tail (Next) and
                    // forward toward the head (Previous).
                    LinkedListNode<T> node = sender.Equals(tssbBack) ? current.Next : current.Previous;
                    OnGotoItem(node);
                    current = node;
                    limitList();
                    enableButtons();
                }
            
            // The navigate-to-current request is reset after every mouse-up, whether or not
            // anything happened.
            _NavigateToCurrent = false;
        }


        /// <summary>
        /// Back needs an older node after the cursor; forward needs a newer one before it. Any
        /// other sender is refused.
        /// </summary>
        private bool CanNavigate(object sender)
        {
            if (sender.Equals(tssbBack))
                return current != null && current.Next != null;
            else
                return sender.Equals(tssbForward) && (current != null && current.Previous != null);
        }


        private void enableButtons()
        {
            // Отключенная функция
        }


        private void OnGotoItem(LinkedListNode<T> node)
        {
            // The node must not be null; callers check this before calling.
            T item = node.Value;

            // Done to prevent AddCurrentItem being called through URI_Changed.
            inProc = true;
            if (GotoItem != null)
                GotoItem(this, new HistoryEventArgs<T>(item));

            inProc = false;
        }
        #endregion

        /// <summary>
        /// A new delegate for the same method and instance compares equal, so these lines remove
        /// the subscriptions made in assignButton.
        /// </summary>
        public void Dispose()
        {
            if (tssbBack != null)
                tssbBack.MouseLeftButtonUp -= new MouseButtonEventHandler(tssb_MouseLeftButtonUp);
            if (tssbForward != null)
                tssbForward.MouseLeftButtonUp -= new MouseButtonEventHandler(tssb_MouseLeftButtonUp);
        }
    }
}
