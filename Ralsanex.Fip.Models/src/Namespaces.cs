// Namespaces that the model files import and that hold no type these models use.
namespace Ralsanex.Fip.Resources
{
}

namespace Ralsanex.Fip.ApplicationTools
{
}
