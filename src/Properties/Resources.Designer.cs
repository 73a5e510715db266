namespace zalrador.Properties
{
    /// <summary>
    /// Strongly typed access to the bitmaps in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("zalrador.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        private static global::System.Drawing.Bitmap get(string name)
        {
            return (global::System.Drawing.Bitmap)ResourceManager.GetObject(name);
        }

        internal static global::System.Drawing.Bitmap attached { get { return get("attached"); } }
        internal static global::System.Drawing.Bitmap but3 { get { return get("but3"); } }
        internal static global::System.Drawing.Bitmap button_off2 { get { return get("button_off2"); } }
        internal static global::System.Drawing.Bitmap clock { get { return get("clock"); } }
        internal static global::System.Drawing.Bitmap dotlist3 { get { return get("dotlist3"); } }
        internal static global::System.Drawing.Bitmap indent { get { return get("indent"); } }
        internal static global::System.Drawing.Bitmap let_new { get { return get("let_new"); } }
        internal static global::System.Drawing.Bitmap let_open { get { return get("let_open"); } }
        internal static global::System.Drawing.Bitmap numlist2 { get { return get("numlist2"); } }
        internal static global::System.Drawing.Bitmap outdent { get { return get("outdent"); } }
        internal static global::System.Drawing.Bitmap replied { get { return get("replied"); } }
        internal static global::System.Drawing.Bitmap trashcan_full { get { return get("trashcan_full"); } }
        internal static global::System.Drawing.Bitmap unformat1 { get { return get("unformat1"); } }
    }
}
