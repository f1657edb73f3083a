/*
 * Supplies fixed sample data for a grid screen: twenty items and a two-column layout naming the
 * item property each column shows. The class has no base type and implements no change
 * notification, so values assigned after binding are not announced.
 */
using com.jallarel.dotnet.stocksrf.models;
using System.Collections.Generic;

namespace com.jallarel.dotnet.stocksrf.viewmodels {
    public class TestTableauViewModel {
        // Est utilisé pour définir les colonnes dans le fichier XAML
        public ColumnConfig ColumnConfig { get; set; }

        // La liste des produits. Ceux-ci sont mappés par le SfDataGrid en
        // leurs propriétés/colonnes respectives
        public IEnumerable<Item> Products { get; set; }

        // L'élément sélectionné, s'il y a lieu
        public Item SelectedItem { get; set; }

        public TestTableauViewModel() {
            // Codes run from ITM1 to ITM20; every item from ITM4 onward has the designation
            // "Article 4".
            Products = new List<Item>() {
                new Item("ITM1","Article 1"),
                new Item("ITM2","Article 2"),
                new Item("ITM3","Article 3"),
                new Item("ITM4","Article 4"),
                new Item("ITM5","Article 4"),
                new Item("ITM6","Article 4"),
                new Item("ITM7","Article 4"),
                new Item("ITM8","Article 4"),
                new Item("ITM9","Article 4"),
                new Item("ITM10","Article 4"),
                new Item("ITM11","Article 4"),
                new Item("ITM12","Article 4"),
                new Item("ITM13","Article 4"),
                new Item("ITM14","Article 4"),
                new Item("ITM15","Article 4"),
                new Item("ITM16","Article 4"),
                new Item("ITM17","Article 4"),
                new Item("ITM18","Article 4"),
                new Item("ITM19","Article 4"),
                new Item("ITM20","Article 4")
            };

            // Star widths share the row in the ratio 2:6, so Code takes a quarter of the width and
            // Designation three quarters.
            ColumnConfig = new ColumnConfig() {
                Columns = new List<Column>() {
                    new Column() {
                        // PropertyName names the Item property shown in the column and has to
                        // match it exactly.
                        Title = "Code",
                        PropertyName = "Code",
                        Width = 2,
                        GridUnitType = Xamarin.Forms.GridUnitType.Star
                    },
                    new Column() {
                        Title = "Designation",
                        PropertyName = "Designation",
                        Width = 6,
                        GridUnitType = Xamarin.Forms.GridUnitType.Star
                    }
                }
            };
        }
    }
}
