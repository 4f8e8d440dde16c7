/*
 * Windows versions; without set values they number 0 to 3 in this order.
 */
namespace belsatra.Types
{
    public enum WindowOS
    {
        Win7,
        Win8,
        Win10,
        Win11
    }
}
