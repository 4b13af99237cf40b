/*
 * Lets the player choose a Cinema4D attraction's movie from a dropdown. setObject adds one option
 * per movie and selects the current one. While the tab is shown, movie changes from elsewhere move
 * the dropdown without firing its callback. A user pick is sent as a command only when it differs
 * from the current movie.
 */
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class Cinema4DSettingsPanel : ObjectInfoTab<Attraction>
	{
		[SerializeField] private TMP_Dropdown movieSelectionDropdown;

		private Cinema4D cinema4D;

		public override void setObject(Attraction attraction)
		{
			base.setObject(attraction);

			// The cast yields null for any other attraction type, and the next lines dereference
			// it, so this panel must only receive Cinema4D instances.
			cinema4D = attraction as Cinema4D;

			int selectedTrackIndex = 0;
			Cinema4D.Movie selectedMovie = cinema4D.getSelectedMovie();
			for (int i = 0; i < cinema4D.movies.Length; i++)
			{
				movieSelectionDropdown.options.Add(new TMP_Dropdown.OptionData(I18N.GetString(cinema4D.movies[i].name) + " (" + TextUtility.formatTimeMinutes(cinema4D.movies[i].duration) + ")"));

				if (selectedMovie == cinema4D.movies[i])
				{
					selectedTrackIndex = i;
				}
			}
			movieSelectionDropdown.RefreshShownValue();

			// If no movie matches, selectedTrackIndex stays 0 and the dropdown keeps its current
			// value.
			if (selectedTrackIndex > 0)
			{
				movieSelectionDropdown.value = selectedTrackIndex;
			}
		}

		protected override void onShow()
		{
			base.onShow();

			cinema4D.OnSelectedMovieChanged += onSelectedMovieChanged;
		}

		protected override void onHide()
		{
			base.onHide();

			cinema4D.OnSelectedMovieChanged -= onSelectedMovieChanged;
		}

		private void onSelectedMovieChanged(int selectedMovieIndex)
		{
			// SetValueWithoutNotify keeps onMovieChanged from running, so an outside change is not
			// sent back as a new command.
			movieSelectionDropdown.SetValueWithoutNotify(selectedMovieIndex);
		}

		public void onMovieChanged(int optionIndex)
		{
			if (cinema4D.getSelectedMovie() != cinema4D.movies[optionIndex])
			{
				AttractionChangeCinema4DMovie command = new AttractionChangeCinema4DMovie(cinema4D, optionIndex);
				CommandController.Instance.addCommand(command);
			}
		}
	}
}
