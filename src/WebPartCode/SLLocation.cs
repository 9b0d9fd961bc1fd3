/*
 * Holds two slider option enums. SLLocation chooses where the after-load script moves the control
 * buttons, inside or outside the image area. SLSliderEffects values are written by name into the
 * plugin's effect option, for example 'fade'.
 */
using System.Web;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;
using System.Web.UI.WebControls.WebParts;

namespace Dorririo.SharePoint.ImageSliderUP.WebPartCode
{
    public enum SLLocation
    {
        TopRightInside,
        /// <summary>
        /// The slider control's location switch has no case for this value, so the buttons keep
        /// their stylesheet position.
        /// </summary>
        TopLeftInside,
        TopCenterInside,
        BottomRightInside,
        BottomLeftInside,
        BottomCenterInside,
        TopRightOutside,
        TopLeftOutside,
        TopCenterOutside,
        BottomRightOutside,
        BottomLeftOutside,
        BottomCenterOutside
    }

    public enum SLSliderEffects
    {
        random,
        sliceDownRight,
        sliceDownLeft,
        sliceUpRight,
        sliceUpLeft,
        sliceUpDown,
        sliceUpDownLeft,
        fold,
        fade,
        boxRandom,
        boxRain,
        boxRainReverse,
        boxRainGrow,
        boxRainGrowReverse
    }
}
