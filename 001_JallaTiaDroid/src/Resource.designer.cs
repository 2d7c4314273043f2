namespace JallaTia.Droid {
    public partial class Resource {

        public partial class Dimension {

            static Dimension() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Dimension() {
            }
        }

        public partial class Drawable {

            // aapt resource value: 0x7F080000
            public const int georg_explorer_mgl = 2131230720;
        }

        public partial class Layout {

            // aapt resource value: 0x7F0B0000
            public const int Tabbar = 2131427328;

            // aapt resource value: 0x7F0B0001
            public const int Toolbar = 2131427329;
        }

        public partial class Mipmap {

            // aapt resource value: 0x7F0D0000
            public const int ic_launcher = 2131492864;

            // aapt resource value: 0x7F0D0001
            public const int ic_launcher_round = 2131492865;
        }
    }
}
