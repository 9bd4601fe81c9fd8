/*
 * Declares Client, a DorsaRen class with no members.
 */
namespace DorsaRen
{
    public class Client { }
}
