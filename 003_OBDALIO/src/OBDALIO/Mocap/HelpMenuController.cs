/*
 * Opens a message box with the About title and message when the About button is clicked, with the
 * application version filled into the message template.
 */
using OBDALIO.MocapStudio;
using UnityEngine;
using UnityEngine.UI;

namespace OBDALIO.Mocap
{
    public class HelpMenuController : MonoBehaviour
    {
        #region Editor Variables
        public Button AboutButton;
        #endregion

        void Start()
        {
            // Only AboutButton is checked. If it is missing, no listener is added.
            if (!this.AreFieldsAssigned("AboutButton"))
                return;

            this.AboutButton.onClick.AddListener(OnAboutButton_MenuItemClick);
        }

        public string AboutTitle = "About Mocap Studio...";
        [TextArea(6, 15)]
        public string AboutMessage = "Welcome to AR 51 Mocap Unleashed!\nThis application allows you to preview and capture motion capture data.\nCurrent version: {0}\nCopyright 2022 AR 51 Company.All rights reserved.";
        public void OnAboutButton_MenuItemClick()
        {
            // The message is a format string, and {0} becomes Application.version. Any literal
            // braces added to the text in the editor must be doubled, or string.Format throws.
            MessageBox.Show(this.AboutTitle, string.Format(this.AboutMessage, Application.version), icon: MessageBox.Icons.AR51Logo);
        }
    }
}
