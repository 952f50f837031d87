using System;
using System.Collections.Generic;

namespace Ralrilor.Classifier
{
    /// <summary>Учитель, для построения классификаторов по выборке</summary>
    public interface IClassifierTeacher : IDisposable
    {
        /// <summary>
        /// Same options type that IClassifier exposes, stating the name and languages this teacher
        /// works with.
        /// </summary>
        IClassifierOptions Options { get; }

        // Методы
        // Осуществляет обучение на выборке и возвращает результаты обучения;
        // В случае успешности обучения выдает в обученном виде;
        IProcessingResult Learn(ITextsBase textBase, IEnumerable<string> globalStopWords, out IClassifier classifier);

        // Устанавливается, если желательно отслеживать процесс обучения
        event ProgressEventHandler LearnProgressEvent;

        // Устанавливается, если желательно получить доступ к анализу обработки каждого элементе выборки
        event ProcessingEventHandler LearnEvent;
    }
}
