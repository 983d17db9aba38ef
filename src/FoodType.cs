/*
 * Food kinds; None is 0 so an unset field means no food, and every other member counts up from 1
 * in declared order.
 */
using UnityEngine;

public enum FoodType
{
	None = 0,
	TRASH,
	TUNA,
	TUNA_FILET,
	NORI_SHEET,
	BREAD_SHEET,
	LEAF_SHEET,
	TOFU_SHEETS,
	RED_CHILI,
	YELLOW_CHILI,
	OCTOPUS,
	CUCUMBER,
	WATERMELON,
	SPRING_ONION,
	PLUM,
	RICE,
	STRAWBERRY,
	POTATO,
	SWEET_POTATO,
	TOMATO,
	SALMON,
	AVOCADO,
	TOFU,
	SALAMI,
	SHRIMP,
	MUSHROOM,
	LETTUCE,
	BEEF,
	CARROT,
	URCHIN,
	ASPARAGUS,
	RADDISH,
	CANDY_CANE,
	GINGER,
	URCHIN_SHELL,
	SQUID
}
