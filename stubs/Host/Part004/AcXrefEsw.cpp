// Stand-in for the CAD program's DGN bind module (AcXrefEsw.arx): DgnBindOperator runs the bind handler
// that the host stand-in hands over when it loads the module (see Modules004.cs).
typedef void (*BindHandler)();
static BindHandler handler = 0;

extern "C" void AcXrefEswSetBindHandler(BindHandler h) { handler = h; }

extern "C" void DgnBindOperator() { if (handler) handler(); }
