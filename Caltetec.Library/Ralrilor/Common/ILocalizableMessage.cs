using System;
using System.Collections.Generic;

namespace Ralrilor.Common
{
    /// <summary>Сообщение с возможностью локализации</summary>
    public interface ILocalizableMessage
    {
        String MessageID { get; } //идентификатор шаблона сообщения, если он есть, для локализации

        String DefaultText { get; } //текст шаблона сообщения для языка по умолчанию

        IList<string> Parameters { get; } //параметры в шаблоне сообщения

        /// <summary>
        /// Puts Parameters into the given pattern, so a localized pattern can stand in for
        /// DefaultText.
        /// </summary>
        String FillPattern(String pattern); //подставить параметры сообщения в заданный паттерн
    }
}
