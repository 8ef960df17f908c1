/// <summary>
/// Divides by 1000 while above 1000, then appends that step's suffix with one decimal: 1500000
/// becomes 1.5M, while 1000 stays 1000.
/// </summary>
public static class DoubleExtensions {

	static readonly string[] mprefixes = {"", "K", "M", "B", "T", "P", "E", "Z", "Y", "O", "N", "D", "U", "DD" };

	public static string ToCustomString(this double val) {
		int i = 0;
		for (; val > 1000 && i < mprefixes.Length - 1; val /= 1000, i++ );
		
		var v = i > 0? val.ToString("F1") : val.ToString("F0");
		if (i > 0)
			v += mprefixes[i];
		return v;
	}
}
