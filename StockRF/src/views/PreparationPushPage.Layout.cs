/*
 * Builds the page's layout in code and binds it to the page's binding context: a header, a
 * designation row, a detail grid ending in the scan entry, a five-column button bar, and a busy
 * indicator drawn over them. Behaviors send the page's Appearing event and the entry's Completed
 * event to view-model commands, each passing the scan entry. Styles and the converter come from
 * GetStaticResource, so the converter is registered before the entry binding asks for it.
 */
using System.Collections.Generic;
using com.jallarel.dotnet.stocksrf.translations;
using com.jallarel.dotnet.stocksrf.views.controls;
using com.jallarel.dotnet.stocksrf.views.converters;
using Prism.Behaviors;
using Xamarin.Forms;

namespace com.jallarel.dotnet.stocksrf.views
{
    public partial class PreparationPushPage : ContentPage
    {
        /// <summary>
        /// Created first so the Appearing behavior can take it as its command parameter.
        /// </summary>
        private SelectableEntry ScanEntry;

        private void InitializeComponent()
        {
            ScanEntry = new SelectableEntry();

            NavigationPage.SetHasBackButton(this, false);
            SetBinding(Page.TitleProperty, new Binding("Title"));

            var appearingBehavior = new EventToCommandBehavior { EventName = "Appearing" };
            appearingBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ScanEntryFocusedCommand"));
            appearingBehavior.CommandParameter = ScanEntry;
            Behaviors.Add(appearingBehavior);

            Resources.Add("ToUpperConverter", new ToUpperConverter());

            var rootGrid = new Grid();
            AbsoluteLayout.SetLayoutFlags(rootGrid, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(rootGrid, new Rectangle(0d, 1d, 1d, 1d));

            var mainGrid = new Grid { RowSpacing = 0d, ColumnSpacing = 0d };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(100) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Header: sheet number, line counter, customer, quantities, pallet and article
            var headerGrid = new Grid { RowSpacing = 0d, ColumnSpacing = 0d };
            Grid.SetRow(headerGrid, 0);
            for (int i = 0; i < 4; i++)
            {
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

            AddToGrid(headerGrid, CreateLabel(new Binding("[ShortPickingList]", source: Translator.Instance), "LabelTitleStyle", LayoutOptions.Start), 0, 0);

            var sheetLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            sheetLayout.Children.Add(CreateLabel(new Binding("PreparationSheet.NumeroBonPreparation"), "LabelValueStyle", LayoutOptions.Start));
            sheetLayout.Children.Add(CreateLabel(new Binding("PreparationSheet.CompteurLignesPreparees"), "LabelValueStyle", LayoutOptions.EndAndExpand));
            sheetLayout.Children.Add(CreateLabel(new Binding("[LabelLineShort]", source: Translator.Instance), "LabelTitleStyle", LayoutOptions.End));
            AddToGrid(headerGrid, sheetLayout, 0, 1);

            var lineLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var customerLabel = CreateLabel(new Binding("PreparationSheetLine.BonPreparation.CustomerAddressShort"), "LabelValueStyle", LayoutOptions.Start);
            customerLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            customerLabel.LineBreakMode = LineBreakMode.NoWrap;
            customerLabel.MaxLines = 1;
            lineLayout.Children.Add(customerLabel);
            lineLayout.Children.Add(CreateLabel(new Binding("PreparationSheetLine.QuantiteDejaPreparee"), "LabelValueStyle", LayoutOptions.EndAndExpand));
            lineLayout.Children.Add(CreateLabel(new Binding("PreparationSheetLine.UniteConditionnement.Code"), "LabelTitleStyle", LayoutOptions.End));
            AddToGrid(headerGrid, lineLayout, 1, 1);

            AddToGrid(headerGrid, CreateLabel(new Binding("[SSCC]", source: Translator.Instance), "LabelTitleStyle", LayoutOptions.Start), 2, 0);
            AddToGrid(headerGrid, CreateLabel(new Binding("PreparationSheetLine.Palette.Code"), "LabelValueStyle", LayoutOptions.Start), 2, 1);
            AddToGrid(headerGrid, CreateLabel(new Binding("[product]", source: Translator.Instance), "LabelTitleStyle", LayoutOptions.Start), 3, 0);
            AddToGrid(headerGrid, CreateLabel(new Binding("PreparationSheetLine.CodeArticle"), "LabelValueStyle", LayoutOptions.Start), 3, 1);
            mainGrid.Children.Add(headerGrid);

            // Article designation
            var designationGrid = new Grid { RowSpacing = 0d };
            Grid.SetRow(designationGrid, 1);
            designationGrid.Children.Add(CreateLabel(new Binding("PreparationSheetLine.DesignationArticle"), "LabelValueStyle", LayoutOptions.Start));
            mainGrid.Children.Add(designationGrid);

            // Line details and scan entry
            var detailGrid = new Grid { RowSpacing = 0d };
            Grid.SetRow(detailGrid, 2);
            for (int i = 0; i < 6; i++)
            {
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            }
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

            AddToGrid(detailGrid, CreateLabel(new Binding("[location]", source: Translator.Instance), "LabelTitleStyle", LayoutOptions.Start), 0, 0);
            AddToGrid(detailGrid, CreateLabel(new Binding("PreparationSheetLine.CodeEmplacement"), "LabelValueStyle", LayoutOptions.Start), 0, 1);

            AddToGrid(detailGrid, CreateVisibleLabel(new Binding("[Lot]", source: Translator.Instance), "LabelTitleStyle", "IsBatchVisible"), 1, 0);
            AddToGrid(detailGrid, CreateVisibleLabel(new Binding("PreparationSheetLine.NumeroLot"), "LabelValueStyle", "IsBatchVisible"), 1, 1);

            AddToGrid(detailGrid, CreateVisibleLabel(new Binding("[SubLot]", source: Translator.Instance), "LabelTitleStyle", "IsSubBatchVisible"), 2, 0);
            AddToGrid(detailGrid, CreateVisibleLabel(new Binding("PreparationSheetLine.SousLot"), "LabelValueStyle", "IsSubBatchVisible"), 2, 1);

            AddToGrid(detailGrid, CreateVisibleLabel(new Binding("[serial]", source: Translator.Instance), "LabelTitleStyle", "IsSerialVisible"), 3, 0);
            AddToGrid(detailGrid, CreateVisibleLabel(new Binding("PreparationSheetLine.NumeroSerie"), "LabelValueStyle", "IsSerialVisible"), 3, 1);

            AddToGrid(detailGrid, CreateLabel(new Binding("[Planned]", source: Translator.Instance), "LabelTitleStyle", LayoutOptions.Start), 4, 0);
            AddToGrid(detailGrid, CreateLabel(new Binding("PreparationSheetLine.QuantitePrevue"), "LabelValueStyle", LayoutOptions.Start), 4, 1);

            AddToGrid(detailGrid, CreateLabel(new Binding("[Scan]", source: Translator.Instance), "LabelTitleStyle", LayoutOptions.Start), 5, 0);

            ScanEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            ScanEntry.SetBinding(Entry.TextProperty, new Binding("Scan.Value", converter: (IValueConverter)GetStaticResource("ToUpperConverter")));
            var completedBehavior = new EventToCommandBehavior { EventName = "Completed" };
            completedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("ScanEntryCompletedCommand"));
            completedBehavior.CommandParameter = ScanEntry;
            ScanEntry.Behaviors.Add(completedBehavior);
            AddToGrid(detailGrid, ScanEntry, 5, 1);
            mainGrid.Children.Add(detailGrid);

            // Command buttons
            var buttonGrid = new Grid { RowSpacing = 0d };
            Grid.SetRow(buttonGrid, 3);
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            for (int i = 0; i < 5; i++)
            {
                buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            var stockButton = CreateImageButton("StockCommand", "StockButtonStyle", 0, "IsStockCommandEnabled");
            buttonGrid.Children.Add(stockButton);
            var notFoundButton = CreateImageButton("NotFoundCommand", "NotFoundButtonStyle", 0, "IsNotFoundCommandEnabled");
            buttonGrid.Children.Add(notFoundButton);
            buttonGrid.Children.Add(CreateImageButton("NextLineCommand", "NextButtonStyle", 1, null));
            buttonGrid.Children.Add(CreateImageButton("StartSsccCommand", "NewSsccButtonStyle", 2, null));
            buttonGrid.Children.Add(CreateImageButton("EndSsccCommand", "EndSsccButtonStyle", 3, null));
            buttonGrid.Children.Add(CreateImageButton("EndCommand", "EndButtonStyle", 4, null));
            mainGrid.Children.Add(buttonGrid);

            rootGrid.Children.Add(mainGrid);

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy"));
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));
            busyIndicator.VerticalOptions = LayoutOptions.Center;
            busyIndicator.HorizontalOptions = LayoutOptions.Center;
            busyIndicator.Style = (Style)GetStaticResource("ActivityIndicatorStyle");
            AbsoluteLayout.SetLayoutFlags(busyIndicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(busyIndicator, new Rectangle(0.5, 0.5, -1d, -1d));
            rootGrid.Children.Add(busyIndicator);

            var absoluteLayout = new AbsoluteLayout();
            absoluteLayout.Children.Add(rootGrid);
            Content = absoluteLayout;
        }

        private object GetStaticResource(string key)
        {
            // Looks up page resources first, then application resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            throw new KeyNotFoundException("StaticResource not found for key " + key);
        }

        private Label CreateLabel(BindingBase textBinding, string styleKey, LayoutOptions horizontalOptions)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, textBinding);
            label.Style = (Style)GetStaticResource(styleKey);
            label.HorizontalOptions = horizontalOptions;
            return label;
        }

        private Label CreateVisibleLabel(BindingBase textBinding, string styleKey, string visibilityPath)
        {
            var label = CreateLabel(textBinding, styleKey, LayoutOptions.Start);
            label.SetBinding(VisualElement.IsVisibleProperty, new Binding(visibilityPath));
            return label;
        }

        private ImageButton CreateImageButton(string commandPath, string styleKey, int column, string enabledPath)
        {
            var button = new ImageButton();
            Grid.SetColumn(button, column);
            button.SetBinding(ImageButton.CommandProperty, new Binding(commandPath));
            // A null path leaves the button visible and enabled; stock and not-found share column
            // 0, so their bound flags decide which one shows.
            if (enabledPath != null)
            {
                button.SetBinding(VisualElement.IsVisibleProperty, new Binding(enabledPath));
                button.SetBinding(VisualElement.IsEnabledProperty, new Binding(enabledPath));
            }
            button.Style = (Style)GetStaticResource(styleKey);
            return button;
        }

        private static void AddToGrid(Grid grid, View view, int row, int column)
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            grid.Children.Add(view);
        }
    }
}
