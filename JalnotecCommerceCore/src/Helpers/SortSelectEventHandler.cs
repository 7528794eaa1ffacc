/*
 * Event callback whose argument is a nullable struct, so a handler can receive null instead of a
 * value.
 */
namespace Jalnotec.Commerce.Core.Helpers
{
    public delegate void SortSelectEventHandler<T> (object sender, T? e)
      where T : struct;
}
