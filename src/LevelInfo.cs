/*
 * Holds one level's display name, number, finish flag and times, and derives a medal rank from
 * them.
 */
using System;
using System.IO.IsolatedStorage;

namespace Hyperbolic
{
	public class LevelInfo
	{
		public string Name { get; set; }

		public int Number { get; set; }

		public bool Finished { get; set; }

		/// <summary>
		/// Rank is 0 with no best time, else 1, 2 or 3; for example a 0:50 best against 1:00 silver
		/// and 0:45 gold gives 2.
		/// </summary>
		public int AchievedMedal {
			get { 
				int medal = 0;

				if (BestTime != TimeSpan.Zero) {
					medal = 1;

					if (BestTime <= TimeForSilver) {
						medal = 2;

						if (BestTime <= TimeForGold) {
							medal = 3;
						}
					}
					
				}

				return medal;
			}
		}

	

		public TimeSpan BestTime { get; set; }

		public TimeSpan TimeForSilver { get; set; }

		public TimeSpan TimeForGold { get; set; }

	}
}
