/*
 * Lets the player choose a motion simulator's movie from a dropdown of names and durations.
 * setObject builds the options and selects the current movie. Between onShow and onHide, movie
 * changes from elsewhere move the dropdown silently. A user pick becomes a command only if it
 * names a different movie.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class MotionSimulatorSettingsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField] private TMP_Dropdown movieSelectionDropdown;

		private MotionSimulator motionSimulator;

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);

			// The cast is null for other attraction types and is dereferenced right away, so only
			// MotionSimulator instances may be passed.
			motionSimulator = attraction as MotionSimulator;

			int selectedTrackIndex = 0;
			MotionSimulator.Movie selectedMovie = motionSimulator.getSelectedMovie();
			for (int i = 0; i < motionSimulator.movies.Length; i++)
			{
				movieSelectionDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString(motionSimulator.movies[i].name) + " (" + TextUtility.formatTimeMinutes(motionSimulator.movies[i].duration) + ")"));

				if (selectedMovie == motionSimulator.movies[i])
				{
					selectedTrackIndex = i;
				}
			}
			movieSelectionDropdown.RefreshShownValue();

			// An index of 0, meaning the first movie or no match, leaves the dropdown's value
			// untouched.
			if (selectedTrackIndex > 0)
			{
				movieSelectionDropdown.value = selectedTrackIndex;
			}
		}

		protected override void onShow()
		{
			base.onShow();

			motionSimulator.OnSelectedMovieChanged += onSelectedMovieChanged;
		}

		protected override void onHide()
		{
			base.onHide();

			motionSimulator.OnSelectedMovieChanged -= onSelectedMovieChanged;
		}

		private void onSelectedMovieChanged(int selectedMovieIndex)
		{
			// Setting the value without notification prevents onMovieChanged from queuing the same
			// change again.
			movieSelectionDropdown.SetValueWithoutNotify(selectedMovieIndex);
		}

		public void onMovieChanged(int optionIndex)
		{
			// The option index is also used as the movie index, since options were added in array
			// order.
			if (motionSimulator.getSelectedMovie() != motionSimulator.movies[optionIndex])
			{
				AttractionChangeMotionSimulatorMovie command = new AttractionChangeMotionSimulatorMovie(motionSimulator, optionIndex);
				CommandController.Instance.addCommand(command);
			}
		}
	}
}
