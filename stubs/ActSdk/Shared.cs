// Stand-in for the CRM host's shared helpers: Act.Shared.Win32.Shell32 (is the process elevated:
// here, does it run as root) and Act.Shared.Windows.Forms (the banner control and the help
// provider the host's dialogs use).
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Act.Shared.Win32
{
	public static class Shell32
	{
		[DllImport( "libc" )]
		private static extern uint geteuid();

		public static bool IsUserAnAdmin()
		{
			return geteuid() == 0;
		}
	}
}

namespace Act.Shared.Windows.Forms
{
	public class ACTHelpProvider : HelpProvider
	{
	}

	/// <summary>
	/// A banner showing a message, with an information mark when ShowInfoImage is set.
	/// </summary>
	public class HidingInfoArea : UserControl
	{
		public enum DisplayStatus
		{
			Expanded,
			Collapsed,
		}

		private readonly Label message = new Label();
		private readonly PictureBox image = new PictureBox();

		public HidingInfoArea()
		{
			BackColor = SystemColors.Info;
			image.Image = SystemIcons.Information.ToBitmap();
			image.SizeMode = PictureBoxSizeMode.CenterImage;
			image.Dock = DockStyle.Left;
			image.Width = 40;
			message.Dock = DockStyle.Fill;
			message.TextAlign = ContentAlignment.MiddleLeft;
			Controls.Add( message );
			Controls.Add( image );
		}

		public DisplayStatus CurrentDisplayStatus { get; private set; }

		public bool ShowInfoImage
		{
			get { return image.Visible; }
			set { image.Visible = value; }
		}

		public override string Text
		{
			get { return message.Text; }
			set { message.Text = value; }
		}

		public void ShowInfoArea( string text )
		{
			Text = text;
			Show();
		}

		protected override void SetVisibleCore( bool value )
		{
			base.SetVisibleCore( value );
			CurrentDisplayStatus = value ? DisplayStatus.Expanded : DisplayStatus.Collapsed;
		}
	}
}
