using System.Windows.Forms;

namespace WeChat
{
	/// <summary>
	/// A panel whose background lets what lies under it show.
	/// </summary>
	public class TransparentPanel : Panel
	{
		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				createParams.ExStyle |= 0x20; // WS_EX_TRANSPARENT
				return createParams;
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
	}
}
