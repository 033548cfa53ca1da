using System.Collections.Generic;

/// <summary>
/// French school grades as numbers in school order (CP = 1 ... Terminale = 12).
/// </summary>
public static class SchoolGrades
{
    static readonly Dictionary<string, int> grades = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase)
    {
        { "CP", 1 }, { "CE1", 2 }, { "CE2", 3 }, { "CM1", 4 }, { "CM2", 5 },
        { "6e", 6 }, { "6ème", 6 }, { "5e", 7 }, { "4e", 8 }, { "3e", 9 },
        { "2nde", 10 }, { "Seconde", 10 }, { "1re", 11 }, { "Première", 11 }, { "Terminale", 12 }
    };

    /// <summary>The grade's number, -1 when unknown.</summary>
    public static int GetGradeToInt(string grade)
    {
        int value;
        return grade != null && grades.TryGetValue(grade.Trim(), out value) ? value : -1;
    }
}
