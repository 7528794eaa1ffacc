// Stands in for MvvmCross's property injector (MvvmCross.IoC): constructible, injects nothing (the IoC container here fills constructors only).
namespace MvvmCross.IoC
{
    public class MvxPropertyInjector
    {
    }
}
