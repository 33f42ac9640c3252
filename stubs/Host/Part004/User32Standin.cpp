// Stand-in for the two window functions of the system's user32 that part 004's tooltip combo box calls
// (Mono on Linux has no user32; part 004's Underlay.dll.config maps "user32" to this library for that part
// only). Both report failure, as for a window that is not a native one: the combo box then shows no
// tooltips over its open list, and nothing else changes.
extern "C" int GetComboBoxInfo(void* hwndCombo, void* info) { return 0; }

extern "C" int GetClientRect(void* hwnd, void* rect) { return 0; }
