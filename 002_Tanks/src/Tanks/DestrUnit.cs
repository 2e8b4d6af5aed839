/*
 * Copies count, damage and the destroyed unit's id from a DestroyedUnit.
 */
namespace Tanks {
	public class DestrUnit
	{
		public int du;
		public int count;
		public int damage;

		public DestrUnit(DestroyedUnit destroyedUnit)
		{
			count = destroyedUnit.count;
			damage = destroyedUnit.damage;
			du = destroyedUnit.du.id;
		}
	}
}
