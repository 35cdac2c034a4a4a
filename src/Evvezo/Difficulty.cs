/*
 * Difficulty levels that NoteGeneration.LoadFileContent accepts as a parameter.
 */
namespace Evvezo.Data
{
    public enum Difficulty
    {
        Easy,
        Normal,
        Hard
    }
}
