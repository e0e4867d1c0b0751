/*
 * A serializable record of one versus-mode action, holding both sides' ids, damage results, and sp
 * changes and totals. winSide reads and writes the same field as actionPara.
 */
using System;
using UnityEngine;

[Serializable]
public class VersusLogRec {
    public VersusAction actionType;
    public int actionPara;
    public int winSide { get { return actionPara; }
        set { actionPara = value; } }
    public string sourceUniqueId;
    public string targetUniqueId;
    public DamageResult sourceDamageResult;
    public DamageResult targetDamageResult;
    public int sourceSpChange;
    public int targetSpChange;
    public int sourceSpResult;
    public int targetSpResult;
}
