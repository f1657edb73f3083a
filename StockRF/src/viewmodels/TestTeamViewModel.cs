/*
 * Builds an in-memory list of 300 TestTeam entries with sequential names and random win and lose
 * counts, and exposes it with a selected entry for data binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using com.jallarel.dotnet.stocksrf.models;

namespace com.jallarel.dotnet.stocksrf.viewmodels {
	public class TestTeamViewModel : INotifyPropertyChanged {
		public List<TestTeam> Teams { get; set; }
		public TestTeam SelectedTeam { get; set; }

		public TestTeamViewModel() {
			var r = new Random();
			Teams = new List<TestTeam>();

			// Random value
			for (int i = 0; i < 300; i++) {
				// Names run from Team 0 to Team 299; Win and Lose each fall in 0 to 9, because
				// Random.Next(10) excludes its upper bound.
				var eachTeam = new TestTeam() {
					Name = "Team "  + i.ToString(),
					Home = "Home "  + i.ToString(),
					Win  = r.Next(10),
					Lose = r.Next(10)
				};

				Teams.Add(eachTeam);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string property) {
			// With no subscribers the event is null, so invoking it without this check would
			// throw.
			if(PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}
	}
}
