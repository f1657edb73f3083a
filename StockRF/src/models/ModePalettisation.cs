/*
 * Palettisation modes as MenuLocal entries with a code and name; three named modes are fetched
 * from ModePalettisationFactory by codes 1, 2 and 3.
 */
using com.jallarel.dotnet.stocksrf.models.factories;

namespace com.jallarel.dotnet.stocksrf.models
{
    public class ModePalettisation : MenuLocal
    {
		/// <summary>
		/// Each getter calls the factory again on every access; nothing is cached here.
		/// </summary>
		public static ModePalettisation PalettisationStock { get => ModePalettisationFactory.Get(1); }
		public static ModePalettisation Depalettisation { get => ModePalettisationFactory.Get(2); }
		public static ModePalettisation PalettisationPreparation { get => ModePalettisationFactory.Get(3); }

        public ModePalettisation(int code, string name) : base(code, name)
        {
        }
    }
}
