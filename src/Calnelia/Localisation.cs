// Calnelia's localisation helpers. CharacterSelectScreen imports the namespace; nothing of it is used yet.
namespace Calnelia.Localisation {
}
