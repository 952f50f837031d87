using System.Windows.Controls;
using System.Windows;

namespace Iveonik.Hubble
{
    /// <summary>
    /// Если компонент предполагает дополнительный функционал навигации, то он должен обязательно
    /// реализовывать этот интерфейс.
    /// </summary>
    /// 
    public interface IHistoryNavigation
    {
        /// <summary>
        /// Кнопка возврата
        /// </summary>
        UIElement BackControl { get; }
        /// <summary>
        /// Кнопка вперед
        /// </summary>
        UIElement ForwardControl { get; }

    }
}
