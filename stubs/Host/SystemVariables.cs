// Stand-in for the CAD program's system variables: their defaults, typed as the parts unbox them
// (one line each; a part that reads another variable adds its line here).
namespace Autodesk.AutoCAD.ApplicationServices
{
	public static partial class Application
	{
		static void DefaultSystemVariables()
		{
			var v = SystemVariables;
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
			v["DWGTITLED"] = (short)0;
			v["CPROFILE"] = "<<Unnamed Profile>>";
		}
	}
}
