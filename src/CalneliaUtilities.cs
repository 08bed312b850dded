// Calnelia's utilities. MainMenuScreen imports the namespace; nothing of it is used yet.
namespace CalneliaUtilities {
}
