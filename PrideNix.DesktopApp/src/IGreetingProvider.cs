/*
 * Interface with two members: one builds a greeting string from input text, the other builds a
 * string from a count.
 */
namespace PrideNix.DesktopApp
{
    public interface IGreetingProvider
    {
        string Greet(string Hello);
        string GetMe(int count);
    }
}
