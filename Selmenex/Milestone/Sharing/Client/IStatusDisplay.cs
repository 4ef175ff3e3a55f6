/*
 * Contract for a display that accepts a session status and shows text messages.
 */
using System.Windows.Forms;

using Selmenex.Commons;

namespace Selmenex.Milestone.Sharing.Client {
	internal interface IStatusDisplay {
        SessionStatus Status {
            set;
        }

		void Display(string text);
	}
}
