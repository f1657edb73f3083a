// The declarations that the truncated generated Resource.designer.cs uses but lacks: the Styleable fields its static
// constructor assigns, and the layouts MainActivity names (Resources/layout).
namespace com.jallarel.dotnet.stocksrf.spe.quadavik.android {

    public partial class Resource {

        public partial class Layout {

            // aapt resource value: 0x7f0c0000
            public const int Tabbar = 2131492864;

            // aapt resource value: 0x7f0c0001
            public const int Toolbar = 2131492865;
        }

        public partial class Styleable {

            /// <summary>
            /// Styleable arrays, declared in one statement as public static fields that are neither
            /// readonly nor initialized. Each reads null until the static constructor assigns it,
            /// so code that reads one before then gets null rather than an empty array. By aapt's
            /// convention, a styleable array holds the attribute resource ids of one
            /// declare-styleable. The names, including underscored ones such as
            /// AppBarLayout_Layout, must match the assignments exactly, or those assignments no
            /// longer compile.
            /// </summary>
            public static int[] ActionBar, ActionBarLayout, ActionMenuItemView, ActionMenuView, ActionMode, ActivityChooserView,
                AlertDialog, AppBarLayout, AppBarLayoutStates, AppBarLayout_Layout, AppCompatImageView, AppCompatSeekBar,
                AppCompatTextHelper, AppCompatTextView, AppCompatTheme, BottomNavigationView, BottomSheetBehavior_Layout, ButtonBarLayout,
                CardView, CollapsingToolbarLayout, CollapsingToolbarLayout_Layout, ColorStateListItem, CompoundButton, CoordinatorLayout,
                CoordinatorLayout_Layout, DesignTheme, DrawableStates, DrawerArrowToggle, FloatingActionButton, FloatingActionButton_Behavior_Layout,
                FontFamily, FontFamilyFont, ForegroundLinearLayout, LinearLayoutCompat, LinearLayoutCompat_Layout, ListPopupWindow,
                MediaRouteButton, MenuGroup, MenuItem, MenuView, NavigationView, PopupWindow,
                PopupWindowBackgroundState, RecycleListView, RecyclerView, ScrimInsetsFrameLayout, ScrollingViewBehavior_Layout, SearchView,
                SfCheckBox, SfNumericTextBox, SfSegmentedControl, SnackbarLayout, Spinner, SwitchCompat,
                TabItem, TabLayout, TextAppearance, TextInputLayout, Toolbar, View,
                ViewBackgroundHelper, ViewStubCompat;
        }
    }
}
