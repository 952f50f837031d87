namespace Iveonik.Hubble {
    /// <summary>
    /// Delegate to request content filtering
    /// </summary>
    /// <param name="sender">sender object</param>
    /// <param name="args">FilterItemsEventArgs</param>
    public delegate void FilterItemsEventHandler(object sender, FilterItemsEventArgs args);

    /// <summary>
    /// Property used to filter content
    /// </summary>
    public enum FilterProperty { Extension, Language }
}
