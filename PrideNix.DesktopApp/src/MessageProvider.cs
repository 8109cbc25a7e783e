/*
 * Holds a small greeting class and a static check that calls it through an IGreetingProvider
 * obtained from ObjectCaster.
 */
namespace PrideNix.DesktopApp
{
    public class MessageProvider
    {
        public string Hello { get => "Hello World" ; }

        public string GetMe(int count)
        {
            return "ME" + count.ToString();
        }

        public string GetMe(int count, int n2)
        {
            return "ME" + count.ToString();
        }
    }

    public class TestCaster
    {
        public static void Test()
        {
           // MessageProvider does not declare IGreetingProvider, so the interface view comes from
           // ObjectCaster.As instead of a language cast.
           IGreetingProvider greeter = Core.Utils.ObjectCaster.As<IGreetingProvider>(new MessageProvider());
            greeter.Greet("asdad");
            greeter.GetMe(22);
        }
    }
}
