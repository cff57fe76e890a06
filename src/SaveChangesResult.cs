/*
 * Lists three outcomes for pending changes: save them, don't save them, or cancel.
 */
namespace StratumWin;
public enum SaveChangesResult { Save, DontSave, Cancel }
