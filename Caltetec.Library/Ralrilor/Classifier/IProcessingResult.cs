using System.Collections.Generic;
using Ralrilor.Common;

namespace Ralrilor.Classifier
{
    /// <summary>Результаты обучения классификатора</summary>
    public interface IProcessingResult
    {
        // Свойства
        // Список предупреждений, возникших при обучении, если предупреждения будут перехвачены, иначе пустой список
        IList<ILocalizableMessage> Warnings { get; }

        // Произошли ли ошибки при обучении, иначе пустая коллекция
        List<ILocalizableMessage> Errors { get; }
    }
}
