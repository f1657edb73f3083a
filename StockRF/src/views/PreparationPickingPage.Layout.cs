/*
 * Builds the picking page's view tree in code. It is a five-row grid of header, designation,
 * details with quantity entry and unit picker, available quantity and buttons, with a busy
 * indicator, all inside an absolute layout. Controls bind by path to the page's binding context.
 * Styles and the converter come from FindResource, so Resources must be filled before any lookup.
 */
using System.Linq;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.viewmodels;
using com.jallarel.dotnet.stocksrf.views.controls;
using com.jallarel.dotnet.stocksrf.views.converters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.jallarel.dotnet.stocksrf.views
{
    public partial class PreparationPickingPage : ContentPage
    {
        #region private members

        /// <summary>
        /// The only control kept in a field.
        /// </summary>
        private SelectableEntry QuantityEntry;

        #endregion

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("ToDecimalConverter", new ToDecimalConverter());
            NavigationPage.SetHasBackButton(this, false);
            this.SetBinding(TitleProperty, "Title");

            var mainGrid = new Grid();
            AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(mainGrid, new Rectangle(0d, 1d, 1d, 1d));

            var contentGrid = new Grid { RowSpacing = 0d };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(250) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Preparation sheet, line, pallet and item
            var headerGrid = new Grid { RowSpacing = 0d };
            Grid.SetRow(headerGrid, 0);
            AddStarRows(headerGrid, 4);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

            headerGrid.Children.Add(CreateLabel("PreparationSheetLabel", "LabelTitleStyle", LayoutOptions.Start));

            var sheetLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(sheetLayout, 0);
            Grid.SetColumn(sheetLayout, 1);
            sheetLayout.Children.Add(CreateLabel("PreparationSheet.NumeroBonPreparation", "LabelValueStyle", LayoutOptions.Start));
            sheetLayout.Children.Add(CreateLabel("PreparationSheet.CompteurLignesPreparees", "LabelValueStyle", LayoutOptions.EndAndExpand));
            var lineShortLabel = new Label();
            lineShortLabel.SetBinding(Label.TextProperty, new Binding("[LabelLineShort]", source: Translator.Instance));
            lineShortLabel.Style = (Style)FindResource("LabelTitleStyle");
            lineShortLabel.HorizontalOptions = LayoutOptions.End;
            sheetLayout.Children.Add(lineShortLabel);
            headerGrid.Children.Add(sheetLayout);

            var lineLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(lineLayout, 1);
            Grid.SetColumn(lineLayout, 1);
            lineLayout.Children.Add(CreateLabel("PreparationSheetLine.QuantiteConditionnement", "LabelValueStyle", LayoutOptions.EndAndExpand));
            lineLayout.Children.Add(CreateLabel("PreparationSheetLine.UniteConditionnement.Code", "LabelTitleStyle", LayoutOptions.End));
            headerGrid.Children.Add(lineLayout);

            headerGrid.Children.Add(CreateLabel("PalletLabel", "LabelTitleStyle", LayoutOptions.Start), 0, 2);
            headerGrid.Children.Add(CreateLabel("Pallet.Code", "LabelValueStyle", LayoutOptions.Start), 1, 2);
            headerGrid.Children.Add(CreateLabel("ItemLabel", "LabelTitleStyle", LayoutOptions.Start), 0, 3);
            headerGrid.Children.Add(CreateLabel("Item.Code", "LabelValueStyle", LayoutOptions.Start), 1, 3);
            contentGrid.Children.Add(headerGrid);

            // Item designation
            var designationGrid = new Grid { RowSpacing = 0d };
            Grid.SetRow(designationGrid, 1);
            designationGrid.Children.Add(CreateLabel("Item.Designation", "LabelValueStyle", LayoutOptions.Start));
            contentGrid.Children.Add(designationGrid);

            // Location, status, batch, serial and picked quantity
            var detailGrid = new Grid { RowSpacing = 0d };
            Grid.SetRow(detailGrid, 2);
            AddStarRows(detailGrid, 6);
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

            detailGrid.Children.Add(CreateLabel("LocationLabel", "LabelTitleStyle", LayoutOptions.Start), 0, 0);
            detailGrid.Children.Add(CreateLabel("Location.Code", "LabelValueStyle", LayoutOptions.Start), 1, 0);
            detailGrid.Children.Add(CreateLabel("StatusLabel", "LabelTitleStyle", LayoutOptions.Start), 0, 1);
            detailGrid.Children.Add(CreateLabel("Status.Code", "LabelValueStyle", LayoutOptions.Start), 1, 1);

            var batchTitleLabel = CreateLabel("BatchLabel", "LabelTitleStyle", LayoutOptions.Start);
            batchTitleLabel.SetBinding(VisualElement.IsVisibleProperty, "IsBatchVisible");
            detailGrid.Children.Add(batchTitleLabel, 0, 2);
            var batchValueLabel = CreateLabel("Batch.Numero", "LabelValueStyle", LayoutOptions.Start);
            batchValueLabel.SetBinding(VisualElement.IsVisibleProperty, "IsBatchVisible");
            detailGrid.Children.Add(batchValueLabel, 1, 2);

            var subBatchTitleLabel = CreateLabel("SubBatchLabel", "LabelTitleStyle", LayoutOptions.Start);
            subBatchTitleLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSubBatchVisible");
            detailGrid.Children.Add(subBatchTitleLabel, 0, 3);
            var subBatchValueLabel = CreateLabel("SubBatch", "LabelValueStyle", LayoutOptions.Start);
            subBatchValueLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSubBatchVisible");
            detailGrid.Children.Add(subBatchValueLabel, 1, 3);

            var serialTitleLabel = CreateLabel("SerialLabel", "LabelTitleStyle", LayoutOptions.Start);
            serialTitleLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSerialVisible");
            detailGrid.Children.Add(serialTitleLabel, 0, 4);
            var serialValueLabel = CreateLabel("Serial", "LabelValueStyle", LayoutOptions.Start);
            serialValueLabel.SetBinding(VisualElement.IsVisibleProperty, "IsSerialVisible");
            detailGrid.Children.Add(serialValueLabel, 1, 4);

            var quantityLabel = new Label();
            quantityLabel.SetBinding(Label.TextProperty, new Binding("[quantity]", source: Translator.Instance));
            quantityLabel.Style = (Style)FindResource("LabelTitleStyle");
            quantityLabel.HorizontalOptions = LayoutOptions.Start;
            detailGrid.Children.Add(quantityLabel, 0, 5);

            var quantityLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(quantityLayout, 5);
            Grid.SetColumn(quantityLayout, 1);

            QuantityEntry = new SelectableEntry();
            QuantityEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            QuantityEntry.Style = (Style)FindResource("LabelValueStyle");
            QuantityEntry.SetBinding(Entry.TextProperty, new Binding("PickedStockLine.PickedQuantity", converter: (IValueConverter)FindResource("ToDecimalConverter")));
            QuantityEntry.Keyboard = Keyboard.Numeric;
            quantityLayout.Children.Add(QuantityEntry);

            var unitPicker = new Picker();
            unitPicker.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Picker));
            unitPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
            unitPicker.SetBinding(Picker.ItemsSourceProperty, "UnitList");
            unitPicker.ItemDisplayBinding = new Binding("Code");
            unitPicker.SetBinding(Picker.SelectedItemProperty, "PickedStockLineUnit");
            unitPicker.SetBinding(Picker.SelectedIndexProperty, "SelectedIndex");
            unitPicker.SetBinding(VisualElement.IsEnabledProperty, "IsUnitModifiable");
            quantityLayout.Children.Add(unitPicker);
            detailGrid.Children.Add(quantityLayout);
            contentGrid.Children.Add(detailGrid);

            // Available quantity
            var availableGrid = new Grid { RowSpacing = 0d };
            Grid.SetRow(availableGrid, 3);
            availableGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            availableGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            var availableTitleLabel = new Label { Text = "Disponible :" };
            availableTitleLabel.Style = (Style)FindResource("LabelTitleStyle");
            availableTitleLabel.HorizontalOptions = LayoutOptions.Start;
            availableGrid.Children.Add(availableTitleLabel, 0, 0);
            availableGrid.Children.Add(CreateLabel("PickedStockLineOrigin.StockLine.QuantiteDisponibleString", "LabelValueStyle", LayoutOptions.Start), 1, 0);
            contentGrid.Children.Add(availableGrid);

            // Buttons
            var buttonGrid = new Grid { RowSpacing = 0d };
            Grid.SetRow(buttonGrid, 4);
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var validateButton = new ImageButton();
            Grid.SetColumn(validateButton, 0);
            validateButton.SetBinding(ImageButton.CommandProperty, "ValidateCommand");
            validateButton.Style = (Style)FindResource("OkButtonStyle");
            buttonGrid.Children.Add(validateButton);

            var endButton = new ImageButton();
            Grid.SetColumn(endButton, 1);
            endButton.SetBinding(ImageButton.CommandProperty, "EndCommand");
            endButton.Style = (Style)FindResource("EndButtonStyle");
            buttonGrid.Children.Add(endButton);
            contentGrid.Children.Add(buttonGrid);

            mainGrid.Children.Add(contentGrid);

            var activityIndicator = new ActivityIndicator();
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            activityIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            activityIndicator.VerticalOptions = LayoutOptions.Center;
            activityIndicator.HorizontalOptions = LayoutOptions.Center;
            activityIndicator.Style = (Style)FindResource("ActivityIndicatorStyle");
            AbsoluteLayout.SetLayoutFlags(activityIndicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(activityIndicator, new Rectangle(0.5, 0.5, -1d, -1d));
            mainGrid.Children.Add(activityIndicator);

            var absoluteLayout = new AbsoluteLayout();
            absoluteLayout.Children.Add(mainGrid);
            Content = absoluteLayout;
        }

        private static void AddStarRows(Grid grid, int count)
        {
            for (int i = 0; i < count; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }
        }

        private Label CreateLabel(string path, string styleKey, LayoutOptions horizontalOptions)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, path);
            label.Style = (Style)FindResource(styleKey);
            label.HorizontalOptions = horizontalOptions;
            return label;
        }

        private object FindResource(string key)
        {
            object value;
            // Page resources are searched before the application's, so a local key shadows a
            // global one; a key found in neither yields null, leaving the caller's Style null.
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }
    }
}
