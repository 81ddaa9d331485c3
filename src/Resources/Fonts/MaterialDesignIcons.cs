namespace VelmeRen.Resources.Fonts
{
    /// <summary>
    /// The Material Design Icons font, registered with the app as "MaterialDesignIcons".
    /// </summary>
    public static class MaterialDesignIcons
    {
    }
}
