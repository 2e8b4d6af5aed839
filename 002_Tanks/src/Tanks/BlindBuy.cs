/*
 * Pairs the tank and crew returned together by a blind purchase into one result object.
 */
namespace Tanks
{
    public class BlindBuy
    {
		public class Result
        {
            public UserUnit tank;
            public UserCrew crew;
            
            public Result(UserUnit tank, UserCrew crew)
            {
                this.tank = tank;
                this.crew = crew;
            }
        }
    }
}
