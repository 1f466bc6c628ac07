/// <summary>
/// The characters' namespace, imported by the level set resources, counter props and animator
/// controller mappings; the helpers themselves (AIUtils) live in the global namespace.
/// </summary>
namespace AI
{
}
