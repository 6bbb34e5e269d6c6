/*
 * Lists button sets: OK is 0, OKCancel 1, and YesNo explicitly 4.
 */
namespace Sollavo.TorreVex.Forms
{
	public enum SuppressableMessageBoxButtons
	{
		OK,
		OKCancel,
		YesNo = 4
	}
}
