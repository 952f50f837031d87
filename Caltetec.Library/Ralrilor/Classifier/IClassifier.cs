using System;
using System.IO;

namespace Ralrilor.Classifier
{
    /// <summary>Окончательный обработчик текстов - классификатор</summary>
    public interface IClassifier : IDisposable
    {
        // Свойства
        IClassifierOptions Options { get; } // Определяет опции, с которыми был создан данный классификатор

        ICategories Categories { get; } // Возвращает список категорий, по которым возможно отнесение

        // Методы
        // Осуществляет классификацию текста и возвращает результаты обработки
        ISingleProcessedData Classificate(string text);

        // Устанавливается, если желательно отслеживать процесс классификации
        event ProgressEventHandler ClassificateProgressEvent;

        /// <summary>
        /// Writes this classifier into a stream supplied by the caller, so the storage medium is
        /// chosen outside the classifier.
        /// </summary>
        void Save(Stream stream);
    }
}
