/*
 * Names the three kinds of element change: added, modified and deleted.
 */
namespace ElteNo.rbstats.ElementModifyStatistic
{
	public enum ElementStatusEnum
	{
		Add,
		Modify,
		Delete
	}
}
