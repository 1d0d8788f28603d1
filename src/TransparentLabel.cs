/*
 * A Label that skips painting its own background and sets WS_EX_TRANSPARENT, so whatever lies
 * beneath shows through.
 */
using System.Windows.Forms;

public class TransparentLabel : Label {
    public TransparentLabel() {
        this.SetStyle(ControlStyles.Opaque, true);
        this.SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
    }
    protected override CreateParams CreateParams {
        get {
            CreateParams cp = base.CreateParams;
            cp.ExStyle |= 0x20; // Turn on WS_EX_TRANSPARENT
            return cp;
        }
    }
}
