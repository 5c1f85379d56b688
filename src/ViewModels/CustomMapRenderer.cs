/*
 * Empty internal class with only a parameterless constructor.
 */
namespace VelnoZa.ViewModels
{
    internal class CustomMapRenderer
    {
        public CustomMapRenderer()
        {
        }
    }
}
