namespace SolvoRo.Droid {
	
	// The resource identifiers of the layouts, ids and styles under Resources/ (the generated part holds the drawables).
	public partial class Resource {
		
		/// <summary>
		/// These values must equal the ids the build gives these resources. Otherwise FindViewById
		/// returns null.
		/// </summary>
		public class Id {
			
			public const int textCopyright = 2131230720;
			
			public const int textVersion = 2131230721;
		}
		
		public class Layout {
			
			public const int splashscreen = 2131427328;
			
			public const int tabs = 2131427329;
			
			public const int toolbar = 2131427330;
		}
		
		public class Style {
			
			public const int MainTheme = 2131755008;
			
			public const int splashscreen = 2131755009;
		}
	}
}
