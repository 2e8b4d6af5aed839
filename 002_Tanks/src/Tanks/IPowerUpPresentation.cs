/*
 * Text shown for a booster of one PowerUpType (see PowerUpPresentation.Get).
 */
namespace Tanks
{
    public interface IPowerUpPresentation
    {
        string GetDescription(PowerUp powerUp);
    }
}
