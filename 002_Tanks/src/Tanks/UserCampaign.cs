/*
 * Holds one player's progress in a campaign: the entry id, the campaign, and one completion value
 * per difficulty, all set by the constructor.
 */
namespace Tanks
{
    public class UserCampaign
    {
        public int id;
        public int campaign;
        public int completedHard;
        public int completedMedium;
        public int completedEasy;

        public UserCampaign(int id, int campaign, int completedHard, int completedMedium, int completedEasy)
        {
            this.id = id;
            this.campaign = campaign;
            this.completedHard = completedHard;
            this.completedMedium = completedMedium;
            this.completedEasy = completedEasy;
        }
    }
}
