/*
 * Plain value snapshot of five buttons and two axes, which OperationInput.UpdateInput can take in
 * one call. Neutralize resets every field to released and zero.
 */
namespace JalneNix.Operation
{
  public struct InputState
  {
    public bool Jump;
    public bool Act1;
    public bool Act2;
    public bool Act3;
    public bool Pause;

    public float Horizontal;
    public float Vertical;

    public InputState(bool jump, bool act1, bool act2, bool act3, bool pause, float horizontal, float vertical)
    {
      Jump = jump;
      Act1 = act1;
      Act2 = act2;
      Act3 = act3;
      Pause = pause;

      Horizontal = horizontal;
      Vertical = vertical;
    }

    public void Neutralize()
    {
      Jump = false;
      Act1 = false;
      Act2 = false;
      Act3 = false;
      Pause = false;

      Horizontal = 0;
      Vertical = 0;
    }
  }
}
