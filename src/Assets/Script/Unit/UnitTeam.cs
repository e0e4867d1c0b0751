/*
 * A list of units that yields the CharAttrib of each member whose attribute component is a
 * CharAttribCPN, skipping the others.
 */
using System.Collections.Generic;

public class UnitTeam : List<Unit>
{
    public IEnumerable<CharAttrib> enumCharAttrib()
    {
        foreach (var teamUnit in this) {
            var charAttribComponent = (teamUnit.unitAttribComponent as CharAttribCPN);
            if (charAttribComponent != null) {
                yield return charAttribComponent.charAttrib;
            }
        }
    }
}
