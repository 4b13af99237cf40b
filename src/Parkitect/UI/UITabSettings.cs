/*
 * Per-panel tab data: an untranslated title, also offered for string extraction, and a tag
 * identifying the tab. When the panel starts or is re-enabled, for example when UITabGroup
 * switches tabs, the translated title becomes the subtitle of the enclosing window frame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	public class UITabSettings : MonoBehaviour, IExtractString
	{
		public string title;
	
		public TabTag tabTag;
	
		private void Start()
		{
			this.setWindowTitle();
		}

		private void OnEnable()
		{
			this.setWindowTitle();
		}

		private void setWindowTitle()
		{
			UIWindowFrame uiWindowFrame = this.GetComponentInParent<UIWindowFrame>();
			if (uiWindowFrame != null)
				uiWindowFrame.setSubtitle(I18N.GetString(this.title));
		}

		public IEnumerable<object> extractString()
		{
			yield return title;
		}

		public enum TabTag
		{
			NONE,
			
			CAMPAIGNS,
			MARKET_RESEARCH,
			GOALS,
			RESEARCH,
			TRANSPORT_SYSTEM_BUILDER,
			GUESTS_OVERVIEW_STATS,
			GUESTS_OVERVIEW_THOUGHTS,
			
			MULTIPLAYER_JOIN,
			MULTIPLAYER_ROOM
		}
	}
}
