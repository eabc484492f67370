/*
 * Defines fifteen status values with no explicit numbers, so Blank is zero and the default.
 */
using System;

namespace DataValues.Observables;

public enum BrushStatus { Blank, Ok, Action, Control, Ignore, None, Neutral, Normal, CautionaryLimit, CriticalLimit, Disabled, Remove, Alert, Average, NotRead };
