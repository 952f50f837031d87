/*
 * Connects every navigation control found in a WPF visual tree through one shared instance. When a
 * control raises NavigationChanged, the results go to every other registered control except those
 * in IgnoreList, which is then emptied. When a control raises FilterItem, the filter goes to every
 * other control. AddRoot must run before any events are relayed, since only controls found then
 * are registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Iveonik.Hubble
{
    public class NavigationManager
    {
        public NavigationManager()
        {

        }

        private static object _locker = new object();
        private static NavigationManager _instance = null;
        public static NavigationManager Instance
        {
            get
            { 
                // The lock lets only one instance be created when threads race on first access.
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new NavigationManager();
                    }
                    return _instance;
                }
            }
        }

        private List<INavigation> _clients = new List<INavigation>();
        public List<INavigation> Controls{get{return _clients;}}
        /// <summary>
        /// Each call subscribes to the found controls and appends them again, with no check for
        /// controls already registered.
        /// </summary>
        public void AddRoot(DependencyObject wpfRoot)
        {
            if (wpfRoot is Visual)
            {
                EnumVisual(wpfRoot as Visual);
            }
        }
        private void EnumVisual(Visual parentVisual)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parentVisual); i++)
            {
                Visual child = VisualTreeHelper.GetChild(parentVisual, i) as Visual;
                if (child is INavigation)
                    {
                        INavigation _client = child as INavigation;
                        _client.NavigationChanged += _client_NavigationChanged;
                        _client.FilterItem += _client_FilterItem;
                        _clients.Add(_client);
                    }
                    // The search continues below navigation controls too, so nested ones are also
                    // registered.
                    EnumVisual(child);
            }
        }

        void _client_FilterItem(object sender, FilterItemsEventArgs args)
        {
            foreach (var client in _clients)
            {
                // The sender is compared by reference, so only the control that raised the filter
                // skips it.
                if (client != sender as INavigation)
                {
                    client.FilterItems(args);
                }
            }
        }

        void _client_NavigationChanged(object sender, NavigationEventArgs args)
        {
            CirculateInformation(sender, args);
        }

        /// <summary>
        /// Коллекция, которая содержит контроллы, у которых не должно происходить событие NavigationManager.CirculateInformation().
        /// </summary>
        public List<object> IgnoreList = new List<object>();
        /// <summary>
        /// Передача информации от одного контрола остальным, а также инициация обработки информации контрола.
        /// </summary>
        /// <param name="sender">Отправитель.</param>
        /// <param name="args">Информация по отправителю.</param>
        private void CirculateInformation(object sender, NavigationEventArgs args)
        {
            bool stop = false;
            if (args.SendingProcess.SendingStage == SendingProceedStage.Start)
            {
                // A new search stops each receiving client's current work before its new results
                // are shown.
                stop = true;
            }
            foreach (var client in _clients)
            {
                //Проверка IgnoreList.
                if (!IgnoreList.Contains(client) && client != sender as INavigation)
                {
                    if (stop) client.StopProcessing();
                    client.NavigateAndShow(args.SendingProcess, args.Agregators);
                }
            }
            //Очищаем IgnoreList после каждого использования.
            Instance.IgnoreList.Clear();
        }

        public void StopClientsProcessing()
        {
            foreach (var _client in _clients)
            {
                _client.StopProcessing();
            }
        }
        //Навигация по контролам.
        public void Navigate(SenderInformation info)
        {
            foreach (var _client in _clients)
            {
                // Only the registered control that is the same object as info.Sender expands it.
                if (_client == info.Sender)
                {
                    _client.ExpandUriBySender(info);
                }
            }
        }
    }
}
