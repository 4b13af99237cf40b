using System;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
	/// <summary>
	/// Asks for a room password. A wrong password (as the checker says) keeps the window open and
	/// shows the error line; a right one raises OnConfirmed and closes the window.
	/// </summary>
	public class EnterPasswordWindow : UIWindow
	{
		public delegate void OnConfirmedHandler(string password);

		public event OnConfirmedHandler OnConfirmed;

		[SerializeField] private TMP_InputField passwordInput;
		[SerializeField] private GameObject wrongPasswordMessage;

		private Func<string, bool> passwordChecker;

		public void setPasswordChecker(Func<string, bool> passwordChecker)
		{
			this.passwordChecker = passwordChecker;
		}

		public void close()
		{
			windowFrame.close();
		}

		public void confirm()
		{
			string password = passwordInput.text;
			if (passwordChecker != null && !passwordChecker(password))
			{
				wrongPasswordMessage.SetActive(true);
				return;
			}

			OnConfirmed?.Invoke(password);
			close();
		}
	}
}
