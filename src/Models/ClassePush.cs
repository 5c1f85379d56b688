/*
 * Groups a title, a message and one extra string, info1, as settable text.
 */
namespace VelnoZa.Models
{
  public  class ClassePush
    {
        public string info1 { get; set; }
        public string title { get; set; }
        public string message { get; set; }

    }
}
