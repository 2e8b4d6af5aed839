/*
 * Holds one crew wound record: ids, wound type, start and end times, and a skillsDisabled value.
 * The full constructor casts the int type to WoundType; the empty constructor leaves every field
 * at its default.
 */
namespace Tanks
{
    /// <summary>
    /// Ранение экипажа
    /// </summary>
    public class UserWound {
        
        public int id;
        public int crew;
        public WoundType wound;        
        public double timeStart;
        public double timeEnd;
        public int skillsDisabled;

        public UserWound() {

        }

        public UserWound(int id, int crew, int wound, double timeStart, double timeEnd, int skillsDisabled) {
            this.id = id;
            this.crew = crew;
            this.wound = (WoundType)wound;
            this.timeStart = timeStart;
            this.timeEnd = timeEnd;            
            this.skillsDisabled = skillsDisabled;
        }


	}
}
