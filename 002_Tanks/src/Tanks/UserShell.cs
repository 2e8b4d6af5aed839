/*
 * Pairs a record id with shell and num values, all set once through the only constructor.
 */
namespace Tanks
{
    /// <summary>
    /// Юзер снаряда
    /// </summary>
    public class UserShell {
        
        public int id;
        public int shell;
        public int num;	

        public UserShell(int id, int shell, int num) {
            this.id = id;
            this.shell = shell;
            this.num = num;
        }        
	}
}
