/*
 * Supplies names of SQL scripts, grouped into nested classes by query area, each name built from
 * one shared pattern.
 */
namespace Attain.Core.Security;

public class SecurityScripts
{
    /// <summary>
    /// Each name fills this pattern; for example, AchList.Secondary.Basic becomes
    /// "Security.Scripts.AchList.Secondary.Basic.sql".
    /// </summary>
    private const string format = "Security.Scripts.{0}.sql";

    /// <summary>
    /// The properties call this on every access, so each string is rebuilt every time rather than
    /// stored.
    /// </summary>
    static string f(string s) => string.Format(format, s);

    public class AchList
    {
        public static string Cte => f("AchList.Cte");
        public static string Select => f("AchList.Select");

        /// <summary>
        /// Nested group names are spelled out with dots in each argument, because the pattern
        /// itself knows nothing of class nesting.
        /// </summary>
        public class Secondary
        {
            public static string Basic => f("AchList.Secondary.Basic");
            public static string TypesPriorities => f("AchList.Secondary.TypesPriorities");
        }
    }

    /// <summary>
    /// The Cte and select parts are separate names; which ones are combined, and in what order, is
    /// left to the caller.
    /// </summary>
    public class AchHierarchical
    {
        public static string Cte => f("AchHierarchical.Cte");
        public static string SelectAch1 => f("AchHierarchical.SelectAch1");
        public static string SelectAch2 => f("AchHierarchical.SelectAch2");
        public static string SelectInd => f("AchHierarchical.SelectInd");
    }

    public class IndList
    {
        public static string Cte => f("IndList.Cte");
        public static string Select => f("IndList.Select");
    }

    public class NotesList
    {
        public static string Select => f("NotesList.Select");
    }

    public class IndHierarchical
    {
        public static string Cte => f("IndHierarchical.Cte");
        public static string Select => f("IndHierarchical.Select");
    }

    public class IndUpdate
    {
        public static string PeersByManager => f("IndUpdate.PeersByManager");
    }

    public class Home
    {
        public static string Ach => f("Home.Ach");
        public static string AchBasic => f("Home.AchBasic");
        public static string Ind => f("Home.Ind");
        public static string SelectLatestAch => f("Home.SelectLatestAch");
        public static string SelectLatestNote => f("Home.SelectLatestNote");
    }
}
