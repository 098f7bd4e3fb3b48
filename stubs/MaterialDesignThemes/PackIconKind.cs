// Stand-in for MaterialDesignThemes' PackIconKind (MaterialDesignThemes is not served here): the icons this program names.
namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        None,
        CheckboxMarkedCircle,
        WindowClose,
    }
}
