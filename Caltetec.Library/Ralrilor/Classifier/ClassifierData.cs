using System;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using Ralrilor.Common;


namespace Ralrilor.Classifier
{
    /// <summary>
    /// A node in a category tree. Owner is the parent category, and Subcategories holds the direct
    /// children.
    /// </summary>
    public interface ICategory
    {
        ICategory Owner { get; }

        ICollection<ICategory> Subcategories { get; }

        string GetCaption(CultureInfo language, Boolean useDefaultIfAbsent);

        string GetCaption(CultureInfo language);

        string GetCaption();

        String Name { get; }
        ICollection<CultureInfo> CaptionLanguages { get; }       
        
    }

    /// <summary>Коллекция категорий.</summary>
    public interface ICategories
    {
        // Корневая категория коллекции
        ICategory Root { get; }

        // Возвращает плоский список категорий
        IList<ICategory> ToList();
    }

    /// <summary>Один обработанный текст</summary>
    public interface ISingleProcessedData
    {
        /// <summary>
        /// The category the text belongs to. WeightedCategories holds the weights the classifier
        /// assigned.
        /// </summary>
        ICategory Category { get; }

        ITextSource TextSource { get; }

        ProblemType ProblemType { get; } //пусто - оценка правильная

        IList<IWeightedCategory> WeightedCategories { get; } //может быть пустым, если не нашлась
    }

    /// <summary>
    /// None marks a correct estimate. Every other value says why the estimate is negative or
    /// missing.
    /// </summary>
    public enum ProblemType //тип отрицательной оценки
    {
        None, //пусто - оценка правильная
        UncertainDetection, //неуверенное определение - оценка отрицательная
        ConflictedSet,
        UnsupportedLanguage,
        TextTooShort,
        OtherError,
        Undefined,
        EmptyText,
        NotInitialized,
        UncategorisedText
    }

    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

    /// <summary>Параметры события прогресса выполнения процесса классификации или обучения</summary>
    public class ProgressEventArgs : CancelEventArgs
    {
        public readonly float Done;
        public readonly ILocalizableMessage Message;


        /// <summary>
        /// Cancel starts as false. A handler sets it to true to ask the running process to stop.
        /// ClassifierTeacher then throws a Cancelation message, which ends learning with an error.
        /// </summary>
        public ProgressEventArgs(float done, ILocalizableMessage message)
            : base(false)
        {
            this.Done = done;
            this.Message = message;
        }
    }

    public enum Solution
    {
        Default, //по умолчанию, данные по данному обрабатываемому элементу (тексту) в готовый набор не включается
        AbortProcessing, //абортировать процесс классификации или обучения по базе
        ExcludeItem //исключить данный обрабатываемый элемент из выборки тестов
    }

    public delegate void ProcessingEventHandler(object sender, ProcessingEventArgs e);

    /// <summary>Параметры события завершения обработки обучением документа</summary>
    public class ProcessingEventArgs : EventArgs
    {
        public readonly ISingleProcessedData LearnData; //накопленные данные обучения (включая обработанный документ)
        public Solution Solution; //решение главного приложения, как принять обработанный результат при обучении
        public readonly ITextsBase TextBase;
        public readonly ILocalizableMessage Message;

        /// <summary>
        /// Solution keeps its default value, Solution.Default, until a handler assigns another
        /// value.
        /// </summary>
        public ProcessingEventArgs(ISingleProcessedData learnData,
            ITextsBase textBase,
            ILocalizableMessage message)
        {
            this.TextBase = textBase;
            this.LearnData = learnData;
            this.Message = message;
        }
    }
}
