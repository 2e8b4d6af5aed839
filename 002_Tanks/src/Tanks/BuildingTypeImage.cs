/*
 * Gives the sprite name for a building type.
 */
namespace Tanks
{
    public class BuildingTypeImage
    {
        public static string GetSpriteName(BuildingType type)
        {
            // The name is the enum member's name, so renaming a BuildingType member changes which
            // sprite is looked up.
            return type.ToString();
        }
    }
}
