/*
 * Declares Invoice, a DorsaRen class that has no members.
 */
namespace DorsaRen
{
    public class Invoice { }
}
