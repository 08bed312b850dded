/*
 * One bit per language, so values combine: French plus German is 4 | 16 = 20.
 */
using System;

[Flags]
public enum LanguageDisabledMatrix
{
	EnglishGB		= 1 << 0,
	EnglishUS		= 1 << 1,
	French			= 1 << 2,
	Italian			= 1 << 3,
	German			= 1 << 4,
	Spanish			= 1 << 5,
	PortugueseBR	= 1 << 6,
	Japanese		= 1 << 7,
}
