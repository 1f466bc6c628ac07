// zdkinit imports the SDK's chat namespaces; the game uses no chat service, so they hold no type.
namespace Wellezo.Dravalin.Services.Chat.Chatroom
{
}
