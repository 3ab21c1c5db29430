/*
 * Declares a delegate type for parameterless methods that return no value.
 */
namespace Evbetix.ClientAgent.Service
{
    internal delegate void ExtensionUpgrade();
}
