namespace garmeFen
{
    /// <summary>
    /// Lookup tables that map the button colors of the mini robot to color codes and groups.
    /// </summary>
    public class ClassMDM
    {
        //Code color table, indexed by the values of ID_COLOR_INDEX
        public static System.Drawing.Color[] Table_COLORS = new System.Drawing.Color[]
        {
        System.Drawing.Color.FromArgb(255,255, 255,255),
        System.Drawing.Color.FromArgb(255,255, 0, 0),
        System.Drawing.Color.FromArgb(255,0, 255, 0),
        System.Drawing.Color.FromArgb(255,0, 0, 255),
        System.Drawing.Color.FromArgb(255,0, 255, 255),
        System.Drawing.Color.FromArgb(255,255, 0, 255),
        System.Drawing.Color.FromArgb(255,255, 255, 0),
        System.Drawing.Color.FromArgb(255,0,0,0),
        };

        //Code color of each button of a mini robot
        //JSON format, each entry holds the colors of the 6 buttons
        //Mini bricks have 6 buttons, there are the following 66 combinations of buttons
        //White(255,255,255)
        //Red(255,0,0)
        //Green(0,255,0)
        //Blue(0,0,255)
        //Turquoise(0,255,255)
        //Fuchsia(255,0,255)
        //Yellow(255,255,0)
        //Black(0,0,0)
        public static string ID_COLOR_INDEX = @"[[1,1,1,1,1,1],[2,2,2,2,2,2],[3,3,3,3,3,3],[4,4,4,4,4,4],[5,5,5,5,5,5],[6,6,6,6,6,6],[1,1,1,6,6,6],[2,2,2,1,1,1],[3,3,3,2,2,2],[4,4,4,3,3,3],[5,5,5,4,4,4],[6,6,6,5,5,5],[1,1,1,5,5,5],[2,2,2,6,6,6],[3,3,3,1,1,1],[4,4,4,2,2,2],[5,5,5,3,3,3],[6,6,6,4,4,4],[1,1,1,4,4,4],[2,2,2,5,5,5],[3,3,3,6,6,6],[4,4,4,1,1,1],[5,5,5,2,2,2],[6,6,6,3,3,3],[1,1,1,3,3,3],[2,2,2,4,4,4],[3,3,3,5,5,5],[4,4,4,6,6,6],[5,5,5,1,1,1],[6,6,6,2,2,2],[1,1,1,2,2,2],[2,2,2,3,3,3],[3,3,3,4,4,4],[4,4,4,5,5,5],[5,5,5,6,6,6],[6,6,6,1,1,1],[1,1,6,6,5,5],[2,2,1,1,6,6],[3,3,2,2,1,1],[4,4,3,3,2,2],[5,5,4,4,3,3],[6,6,5,5,4,4],[1,1,5,5,3,3],[2,2,6,6,4,4],[3,3,1,1,5,5],[4,4,2,2,6,6],[5,5,3,3,1,1],[6,6,4,4,2,2],[1,1,4,4,1,1],[2,2,5,5,2,2],[3,3,6,6,3,3],[4,4,1,1,4,4],[5,5,2,2,5,5],[6,6,3,3,6,6],[1,1,3,3,5,5],[2,2,4,4,6,6],[3,3,5,5,1,1],[4,4,6,6,2,2],[5,5,1,1,3,3],[6,6,2,2,4,4],[1,1,2,2,3,3],[2,2,3,3,4,4],[3,3,4,4,5,5],[4,4,5,5,6,6],[5,5,6,6,1,1],[6,6,1,1,2,2]]";


        //Table_GROUPS[x] is the color of group code x
        //Group code 0 Black(0,0,0)
        //Group code 1 Red(255,0,0)
        //Group code 2 Green(72,186,0)
        //Group code 3 Blue(0,132,229)
        //Group code 4 Turquoise(0,229,211)
        //Group code 5 Pink(229,0,203)
        //Group code 6 yellow(255,216,0)
        public static System.Drawing.Color[] Table_GROUPS = new System.Drawing.Color[]{
        System.Drawing.Color.FromArgb(255, 0, 0, 0),
        System.Drawing.Color.FromArgb(255, 255, 0, 0),
        System.Drawing.Color.FromArgb(255, 72, 186, 0),
        System.Drawing.Color.FromArgb(255, 0, 132, 229),
        System.Drawing.Color.FromArgb(255, 0, 229, 211),
        System.Drawing.Color.FromArgb(255, 229, 0, 203),
        System.Drawing.Color.FromArgb(255, 255, 216, 0),
      };


        //Corresponding group code for each button of mini robot
        //JSON format, each entry holds the group codes of the 6 buttons
        //Mini bricks have 6 buttons, there are the following 16 combinations of buttons
        //Black(0,0,0)
        //Red(255,0,0)
        //Green(72,186,0)
        //Blue(0,132,229)
        //Turquoise(0,229,211)
        //Pink(229,0,203)
        //Yellow(255,216,0)
        public static string ID_GROUP_INDEX = @"[[1,0,1,0,1,0],[2,0,2,0,2,0],[3,0,3,0,3,0],[4,0,4,0,4,0],[5,0,5,0,5,0],[6,0,6,0,6,0],[1,0,2,0,3,0],[2,0,3,0,4,0],[3,0,4,0,5,0],[4,0,5,0,6,0],[5,0,6,0,1,0],[6,0,1,0,2,0],[1,0,3,0,5,0],[2,0,4,0,6,0],[3,0,5,0,1,0],[4,0,6,0,2,0]]";
    }
}
