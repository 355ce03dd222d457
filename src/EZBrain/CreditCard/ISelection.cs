/*
 * Empty marker interface, implemented by CreditCards.
 */
namespace EZBrain.CreditCard
{
    public interface ISelection
    {

    }
}
