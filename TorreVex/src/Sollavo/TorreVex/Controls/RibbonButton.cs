using System.Drawing;
using System.Windows.Forms;

namespace Sollavo.TorreVex.Controls
{
    /// <summary>
    /// A menu button that stays pressed while its screen shows.
    /// </summary>
    public class RibbonButton : Button
    {
        private static readonly Color s_pressedColor = Color.FromArgb(200, 214, 229);
        private bool m_isFlat;
        private bool m_isPressed;

        /// <summary>
        /// Drawn flat, with no raised edge, while not pressed.
        /// </summary>
        public bool IsFlat
        {
            get { return m_isFlat; }
            set { m_isFlat = value; updateLook(); }
        }

        /// <summary>
        /// Drawn sunk and shaded while pressed.
        /// </summary>
        public bool IsPressed
        {
            get { return m_isPressed; }
            set { m_isPressed = value; updateLook(); }
        }

        private void updateLook()
        {
            FlatStyle = m_isPressed || m_isFlat ? FlatStyle.Flat : FlatStyle.Standard;
            FlatAppearance.BorderSize = m_isPressed ? 2 : m_isFlat ? 0 : 1;
            FlatAppearance.BorderColor = SystemColors.ControlDarkDark;
            BackColor = m_isPressed ? s_pressedColor : SystemColors.Control;
            UseVisualStyleBackColor = !m_isPressed;
        }
    }
}
