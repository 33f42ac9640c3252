// Stand-in for the CAD program's system variables: their defaults, typed as the parts unbox them
// (one line each; a part that reads another variable adds its line here).
namespace Autodesk.AutoCAD.ApplicationServices
{
	public static partial class Application
	{
		static void DefaultSystemVariables()
		{
			var v = SystemVariables;
			Part007SystemVariables(); // DBMOD and DXEVAL on the drawing (Part007/DatabaseExtras.cs)
			v["SDI"] = (short)0;
			v["AUDITCTL"] = (short)0;
			v["ISAVEBAK"] = (short)1;
			v["FILEDIA"] = (short)1;
			v["CMDDIA"] = (short)1;
			v["CMDECHO"] = (short)1;
			v["PICKFIRST"] = (short)1;
			v["DBMOD"] = (short)0;
			v["CVPORT"] = (short)2;
			v["LUNITS"] = (short)2;
			v["LUPREC"] = (short)4;
			v["AUNITS"] = (short)0;
			v["AUPREC"] = (short)0;
			v["INSUNITS"] = (short)0;
			v["UNITMODE"] = (short)0;
			v["DIMZIN"] = (short)0;
			v["ANGBASE"] = 0.0;
			v["ANGDIR"] = (short)0;
			v["BLOCKEDITOR"] = (short)0; // set by BEDIT/BCLOSE (Part001)
			v["BACTIONCOLOR"] = "7"; // Part001 (block editor settings)
			v["BPARAMETERCOLOR"] = "170"; // Part001
			v["BPARAMETERSIZE"] = (short)12; // Part001
			v["BGRIPOBJSIZE"] = (short)8; // Part001
			v["CPROFILE"] = "<<Unnamed Profile>>"; // Part004
			v["FULLOPEN"] = (short)1; // Part008
			v["LAYLOCKFADECTL"] = (short)50; // Part008
			v["LAYOUTREGENCTL"] = (short)2; // Part008
			v["REFEDITNAME"] = ""; // Part008
			v["SETBYLAYERMODE"] = (short)255; // Part008
		}
	}
}
