/*
 * Builds a resource dictionary of named styles in code for grids, text and icon buttons, labels,
 * entries, a loading indicator and a data grid. InitializeComponent registers each entry under its
 * key. Small helpers wrap a property and value in a Setter and load icons from embedded resources.
 * Each helper call returns a new Style, so keys built by the same helper still get separate
 * objects.
 */
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using com.jallarel.dotnet.stocksrf.custom.view_cells.utils;

namespace com.jallarel.dotnet.stocksrf
{
    public partial class VerticalStyles : ResourceDictionary
    {
        private const string ImagesPrefix = "com.jallarel.dotnet.stocksrf.images.";

        /// <summary>
        /// ResourceDictionary.Add rejects a key that is already present, so each new style needs a
        /// new name.
        /// </summary>
        private void InitializeComponent()
        {
            var gridStyle = new Style(typeof(Grid));
            gridStyle.Setters.Add(CreateSetter(Grid.ColumnSpacingProperty, 0d));
            gridStyle.Setters.Add(CreateSetter(Grid.RowSpacingProperty, 0d));
            Add("GridStyle", gridStyle);

            Add("LoginButtonStyle", OrangeButtonStyle());
            Add("NavigationButtonStyle", OrangeButtonStyle());
            Add("MenuNavigationButtonStyle", OrangeButtonStyle());

            var okButtonStyle = new Style(typeof(ImageButton));
            okButtonStyle.Setters.Add(CreateSetter(ImageButton.SourceProperty, Image("icons8.icons8-case-cochée-48.png")));
            okButtonStyle.Setters.Add(CreateSetter(VisualElement.BackgroundColorProperty, Color.FromHex("#daeddb")));
            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            var normal = new VisualState { Name = "Normal" };
            normal.Setters.Add(CreateSetter(VisualElement.ScaleProperty, 1d));
            commonStates.States.Add(normal);
            var pressed = new VisualState { Name = "Pressed" };
            pressed.Setters.Add(CreateSetter(VisualElement.ScaleProperty, 0.8));
            commonStates.States.Add(pressed);
            var focused = new VisualState { Name = "Focused" };
            focused.Setters.Add(CreateSetter(VisualElement.ScaleProperty, 0.5));
            commonStates.States.Add(focused);
            var stateGroups = new VisualStateGroupList();
            stateGroups.Add(commonStates);
            okButtonStyle.Setters.Add(CreateSetter(VisualStateManager.VisualStateGroupsProperty, stateGroups));
            Add("OkButtonStyle", okButtonStyle);

            Add("CancelButtonStyle", ImageButtonStyle("icons8.icons8-fermer-la-fenêtre-48.png", Color.FromHex("#f78880")));
            Add("EndButtonStyle", ImageButtonStyle("icons8.icons8-retour-48.png", Color.FromHex("#d7eafa")));
            Add("DeleteButtonStyle", ImageButtonStyle("icons8.icons8-supprimer-48.png", Color.WhiteSmoke));
            Add("NewSsccButtonStyle", ImageButtonStyle("icons8.icons8-newSSCC-48.png", Color.WhiteSmoke));
            Add("EndSsccButtonStyle", ImageButtonStyle("icons8.icons8-endSSCC-48.png", Color.WhiteSmoke));
            Add("CreatePalletButtonStyle", ImageButtonStyle("icons8.icons8-palette-50.png", Color.WhiteSmoke));
            Add("NotFoundButtonStyle", ImageButtonStyle("icons8.icons8-aucun-résultat-48.png", Color.WhiteSmoke));
            Add("SynchroniseButtonStyle", ImageButtonStyle("icons8.icons8-synchroniser-48.png", Color.WhiteSmoke));
            Add("DetailButtonStyle", ImageButtonStyle("icons8.icons8-details-48.png", Color.WhiteSmoke));
            Add("PrintButtonStyle", ImageButtonStyle("icons8.icons8-impression-48.png", Color.WhiteSmoke));
            Add("OverPackingButtonStyle", ImageButtonStyle("icons8.icons8-boîte-en-carton-48.png", Color.WhiteSmoke));
            Add("NewButtonStyle", ImageButtonStyle("icons8.icons8-new-copy-48.png", Color.WhiteSmoke));
            Add("SelectButtonStyle", ImageButtonStyle("icons8.icons8-chercher-48.png", Color.WhiteSmoke));
            Add("ProposeButtonStyle", ImageButtonStyle("icons8.icons8-propose-48.png", Color.WhiteSmoke));
            Add("NextButtonStyle", ImageButtonStyle("icons8.icons8-suivant-48.png", Color.WhiteSmoke));

            Add("ConfigBtnStyle", NarrowImageButtonStyle("icons8.icons8-parametres-48.png"));
            Add("UpdateBtnStyle", NarrowImageButtonStyle("icons8.icons8-upgrade-48.png"));
            Add("VisibleHideBtnStyle", NarrowImageButtonStyle("icons8.icons8-visible-48.png"));
            Add("DetailBtnStyle", NarrowImageButtonStyle("icons8.icons8-details-48.png"));
            Add("ShareBtnStyle", NarrowImageButtonStyle("icons_flat.share.png"));
            Add("RemoveBtnStyle", NarrowImageButtonStyle("icons8.icons8-fermer-la-fenêtre-48.png"));

            Add("SaveButtonStyle", ImageButtonStyle("icons8.icons8-enregistrer-et-fermer-48.png", Color.WhiteSmoke));
            Add("ValidButtonStyle", ImageButtonStyle("icons8.icons8-approbation-48.png", Color.WhiteSmoke));
            Add("AnomalyButtonStyle", ImageButtonStyle("icons8.icons8-anomaly-48.png", Color.WhiteSmoke));
            Add("PauseButtonStyle", ImageButtonStyle("icons8.icons8-pause-48.png", Color.WhiteSmoke));
            Add("StockButtonStyle", ImageButtonStyle("icons8.icons8-stock2-48.png", Color.WhiteSmoke));

            var okBtnStyle = new Style(typeof(Button));
            okBtnStyle.Setters.Add(CreateSetter(VisualElement.BackgroundColorProperty, Color.FromHex("#daeddb")));
            Add("OkBtnStyle", okBtnStyle);

            var endBtnStyle = new Style(typeof(Button));
            endBtnStyle.Setters.Add(CreateSetter(VisualElement.BackgroundColorProperty, Color.FromHex("#d7eafa")));
            Add("EndBtnStyle", endBtnStyle);

            var printBtnStyle = new Style(typeof(Button));
            printBtnStyle.Setters.Add(CreateSetter(VisualElement.BackgroundColorProperty, Color.WhiteSmoke));
            Add("PrintBtnStyle", printBtnStyle);

            var overPackingBtnStyle = new Style(typeof(Button));
            overPackingBtnStyle.Setters.Add(CreateSetter(Button.ImageSourceProperty, Image("icons8.icons8-boîte-en-carton-48.png")));
            overPackingBtnStyle.Setters.Add(CreateSetter(VisualElement.BackgroundColorProperty, Color.WhiteSmoke));
            Add("OverPackingBtnStyle", overPackingBtnStyle);

            var labelTitleStyle = new Style(typeof(Label));
            labelTitleStyle.Setters.Add(CreateSetter(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label))));
            labelTitleStyle.Setters.Add(CreateSetter(Label.FontAttributesProperty, FontAttributes.Bold));
            labelTitleStyle.Setters.Add(CreateSetter(Label.HorizontalTextAlignmentProperty, TextAlignment.Center));
            labelTitleStyle.Setters.Add(CreateSetter(View.VerticalOptionsProperty, LayoutOptions.Center));
            Add("LabelTitleStyle", labelTitleStyle);

            var labelValueStyle = new Style(typeof(Label));
            labelValueStyle.Setters.Add(CreateSetter(Label.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Label))));
            labelValueStyle.Setters.Add(CreateSetter(Label.HorizontalTextAlignmentProperty, TextAlignment.Center));
            labelValueStyle.Setters.Add(CreateSetter(View.VerticalOptionsProperty, LayoutOptions.Center));
            Add("LabelValueStyle", labelValueStyle);

            var entryStyle = new Style(typeof(Entry));
            entryStyle.Setters.Add(CreateSetter(Entry.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Entry))));
            entryStyle.Setters.Add(CreateSetter(Entry.HorizontalTextAlignmentProperty, TextAlignment.Start));
            entryStyle.Setters.Add(CreateSetter(View.VerticalOptionsProperty, LayoutOptions.Center));
            Add("EntryStyle", entryStyle);

            var menuButtonStyle = new Style(typeof(Button));
            menuButtonStyle.Setters.Add(CreateSetter(Button.FontSizeProperty, Device.GetNamedSize(NamedSize.Large, typeof(Button))));
            menuButtonStyle.Setters.Add(CreateSetter(VisualElement.BackgroundColorProperty, Color.Azure));
            menuButtonStyle.Setters.Add(CreateSetter(VisualElement.HeightRequestProperty, 70d));
            Add("MenuButtonStyle", menuButtonStyle);

            var activityIndicatorStyle = new Style(typeof(ActivityIndicator));
            activityIndicatorStyle.Setters.Add(CreateSetter(VisualElement.HeightRequestProperty, 50d));
            activityIndicatorStyle.Setters.Add(CreateSetter(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand));
            activityIndicatorStyle.Setters.Add(CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand));
            activityIndicatorStyle.Setters.Add(CreateSetter(ActivityIndicator.ColorProperty, Color.LightGreen));
            activityIndicatorStyle.Setters.Add(CreateSetter(VisualElement.BackgroundColorProperty, Color.Transparent));
            activityIndicatorStyle.Setters.Add(CreateSetter(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.PositionProportional));
            activityIndicatorStyle.Setters.Add(CreateSetter(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.5, 0.5, -1d, -1d)));
            Add("ActivityIndicatorStyle", activityIndicatorStyle);

            var validationErrorLabelStyle = new Style(typeof(Label));
            validationErrorLabelStyle.Setters.Add(CreateSetter(Label.TextColorProperty, Color.Red));
            validationErrorLabelStyle.Setters.Add(CreateSetter(Label.FontSizeProperty, 12d));
            Add("ValidationErrorLabelStyle", validationErrorLabelStyle);

            var dataGridStyle = new Style(typeof(SfDataGrid));
            dataGridStyle.Setters.Add(CreateSetter(SfDataGrid.RowHeightProperty, 30d));
            dataGridStyle.Setters.Add(CreateSetter(SfDataGrid.HeaderRowHeightProperty, 30d));
            Add("SfDataGridStyle", dataGridStyle);

            Add("LogSendButtonStyle", ImageButtonStyle("icons_flat.logsend.png", Color.WhiteSmoke));
        }

        private static Setter CreateSetter(BindableProperty property, object value)
        {
            return new Setter { Property = property, Value = value };
        }

        private static object Image(string name)
        {
            // The resource id is the prefix plus the relative name, so
            // "icons8.icons8-pause-48.png" becomes
            // com.jallarel.dotnet.stocksrf.images.icons8.icons8-pause-48.png.
            var image = new EmbeddedImage { ResourceId = ImagesPrefix + name };
            return ((IMarkupExtension)image).ProvideValue(null);
        }

        private static Style OrangeButtonStyle()
        {
            var style = new Style(typeof(Button));
            style.Setters.Add(CreateSetter(Button.FontSizeProperty, Device.GetNamedSize(NamedSize.Medium, typeof(Button))));
            style.Setters.Add(CreateSetter(Button.TextColorProperty, Color.White));
            style.Setters.Add(CreateSetter(VisualElement.BackgroundColorProperty, Color.Orange));
            style.Setters.Add(CreateSetter(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand));
            return style;
        }

        private static Style ImageButtonStyle(string imageName, Color background)
        {
            var style = new Style(typeof(ImageButton));
            style.Setters.Add(CreateSetter(ImageButton.SourceProperty, Image(imageName)));
            style.Setters.Add(CreateSetter(VisualElement.BackgroundColorProperty, background));
            return style;
        }

        private static Style NarrowImageButtonStyle(string imageName)
        {
            var style = new Style(typeof(ImageButton));
            // The width is fixed at 50 and the background at WhiteSmoke, so only the icon varies
            // between these styles.
            style.Setters.Add(CreateSetter(VisualElement.WidthRequestProperty, 50d));
            style.Setters.Add(CreateSetter(ImageButton.SourceProperty, Image(imageName)));
            style.Setters.Add(CreateSetter(VisualElement.BackgroundColorProperty, Color.WhiteSmoke));
            return style;
        }
    }
}
