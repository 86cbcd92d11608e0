/*
 * Defines callback signatures for passing a message with an integer color, or a status line.
 */
using System.Windows.Forms;

namespace Belnelia.SupplyChain.PIMS.PimsModelValidation
{
    public delegate void SendMessageCallback(string Message, int color);
    public delegate void SendStatLineCallback(string statMessage);
}
