/*
 * Static checks that throw InvalidOperationException on failure; AssertNotNull adds " should not
 * be null" to the name.
 */
using System;

public class Assertion
{
	private Assertion ()
	{
	}

	public static void Assert (bool expression, string assertErrorMessage)
	{
		if (!expression) {
			throw new InvalidOperationException (assertErrorMessage);
		}
	}

	public static void AssertNotNull (Object pointer, string name)
	{
		Assert (!(pointer == null), name + " should not be null");
	}
}
