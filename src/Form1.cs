/*
 * Main application window; its constructor only runs the designer-generated initialization.
 */
using System.Windows.Forms;

namespace MidaLia
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }
    }
}
