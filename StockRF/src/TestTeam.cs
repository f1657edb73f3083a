/*
 * Holds a team's name, home, and its win and loss counts.
 */
namespace com.jallarel.dotnet.stocksrf
{
    public class TestTeam
    {
        public string Name { get; set; }
        public string Home { get; set; }
        public int Win { get; set; }
        public int Lose { get; set; }
    }
}
