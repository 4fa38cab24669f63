namespace EarPhone
{
    /// <summary>
    /// 耳机产品
    /// </summary>
    public enum Product
    {
        /// <summary>
        /// Order sets the implicit values, so new products go at the end.
        /// </summary>
        AW83,
        AW85
    }
}
