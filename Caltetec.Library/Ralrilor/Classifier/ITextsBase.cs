using System;
using System.Collections.Generic;
using System.Globalization;

namespace Ralrilor.Classifier
{
    /// <summary>Интерфейс хранилища обучающих текстов</summary>
    public interface ITextsBase
    {
        /// <summary>Корневая категория с иерархией категорий</summary>
        /// <remarks>Из интерфейса наружу текстов возвращается только категории, назначенные текстам</remarks>
        ICategories Categories { get; }

        ///<summary>Текст с назначением категории</summary>
        IList<ITextSource> TextSources { get; }

        // Метод возвращает объекты текста, соответствующие заданной категории.
        // Если категория не найдена, то результат пуст
        IList<ITextSource> GetSources(ICategory category);
    }

    /// <summary>Исходный текст из обучающей выборки</summary>
    public interface ITextSource
    {
        /// <summary>Категории, назначенные тексту</summary>

        IList<ICategory> Categories { get; }

        /// <summary>Имя документа, опционально</summary>
        /// <returns>Имя документа или пустая строка, если имени нет. Метод никогда не возвращает null.</returns>
        String Name { get; }

        /// <summary>Текст события. Может быть длинным, до многих сотен мегабайт</summary>
        String Text { get; }

        /// <summary>
        /// Given as a CultureInfo, the same key type MultilingualClassifier uses to choose a
        /// per-language subclassifier.
        /// </summary>
        CultureInfo MainLanguage { get; }
    }

    /// <summary>Пара категория-вес</summary>
    public interface IWeightedCategory : ICategory
    {
        /// <summary>
        /// This type both is an ICategory and wraps one. Category is the wrapped category that
        /// Weight belongs to.
        /// </summary>
        ICategory Category { get; }
        Single Weight { get; }

        Boolean IsDetected { get; }
    }
 }
