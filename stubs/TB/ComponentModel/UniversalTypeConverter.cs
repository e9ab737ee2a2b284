// Stand-in for TB.ComponentModel (Universal Type Converter): the project only imports the namespace and calls nothing in it.
namespace TB.ComponentModel
{
    public static partial class UniversalTypeConverter
    {
    }
}
