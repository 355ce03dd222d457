// The namespace EZBrain: files import it (using EZBrain;) whether or not they use a type of it.
namespace EZBrain
{
}
