// AdProviderZade imports the SDK's registration namespace; the game uses none of its types.
namespace Wellezo.Dravalin.Services.Registration
{
}
