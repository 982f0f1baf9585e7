// Stands in for the Android platform: the framework's own resource ids (android.R).
namespace Android
{
    public sealed class Resource
    {
        public static class Animation
        {
            public const int FadeIn = 0x010a0000;
            public const int FadeOut = 0x010a0001;
        }

        public static class Attribute
        {
            public const int StateChecked = 0x010100a0;
        }

        public static class Color
        {
            public const int White = 0x0106000b;
        }

        public static class Drawable
        {
            public const int IcDialogAlert = 0x01080027;
        }

        public static class Id
        {
            public const int Content = 0x01020002;
            public const int Home = 0x0102002c;
            public const int Text1 = 0x01020014;
            internal const int DatePicker = 0x01020403;
            internal const int TimePicker = 0x01020404;
            internal const int SearchButton = 0x01020400;
            internal const int SearchCloseBtn = 0x01020401;
            internal const int SearchSrcText = 0x01020402;
        }
    }
}
