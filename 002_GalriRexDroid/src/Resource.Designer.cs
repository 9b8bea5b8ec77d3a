#pragma warning disable 1591

namespace GalriRex.Droid

{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.99")]
	public partial class Resource
	{
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues ();
		}

		public partial class Drawable
		{
			public const int camera = 0x7f020000;
			public const int globe = 0x7f020001;
			public const int @lock = 0x7f020002;
			public const int mainLogo2 = 0x7f020003;
			public const int question = 0x7f020004;
			public const int settings = 0x7f020005;
			public const int sound = 0x7f020006;
			public const int user = 0x7f020007;
		}

		public partial class Layout
		{
			public const int Tabbar = 0x7f030000;
			public const int Toolbar = 0x7f030001;
		}

		public partial class Mipmap
		{
			public const int ic_launcher = 0x7f040000;
		}

		public partial class Raw
		{
			public const int just_maybe = 0x7f050000;
			public const int mixkit_facility_alarm_sound_999 = 0x7f050001;
		}

		public partial class String
		{
			public const int default_channel_description = 0x7f060000;
			public const int default_channel_name = 0x7f060001;
			public const int info_channel_description = 0x7f060002;
			public const int info_channel_name = 0x7f060003;
			public const int main_channel_description = 0x7f060004;
			public const int main_channel_name = 0x7f060005;
		}

		public partial class Style
		{
			public const int MainTheme = 0x7f070000;
		}
	}
}
#pragma warning restore 1591
