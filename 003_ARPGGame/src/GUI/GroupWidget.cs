/*
 * Plain container widget whose size is set explicitly. The size comes either from the constructor
 * or later from SetBounds, which the reusable-template producer uses to grow the group.
 */
using OpenTK;

namespace ARPGGame.GUI
{
    public class GroupWidget : Widget
    {
        public GroupWidget(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public void SetBounds(int width,int height)
        {
            Width = width;
            Height = height;
        }
    }

    
}
