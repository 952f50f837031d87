using System.IO;
using System.Globalization;

namespace Ralrilor.Classifier
{
    /// <summary>Фабрика для создания классификаторов, учителей и опций</summary>
    public interface IClassifierCreator
    {
        // Свойства
        IClassifierOptions Options { get; } // Определяет опции, с которыми создан данный класс

        // Методы

        // Создаёт учителя, который обучает классификатор на выборке, по которой можно затем создать классификатор
        // с помощью метода Create 
        IClassifierTeacher CreateTeacher(CultureInfo learnLanguage);

        // Создание классификатора
        IClassifier Create(Stream stream);

        /// <summary>
        /// MultilingualClassifierCreator treats this string as a folder holding one classifier file
        /// per language.
        /// </summary>
        IClassifier Create(string connectString);

    }
}
