/*
 * Reads the DCS-BIOS definition files from the folder in Definitions.Instance.DcsDocPath into
 * three shared static maps: settable inputs go in eventDefs, exported outputs in varDefs, and
 * alias lists in aircraftAliases. LoadDefinitions clears all three, loads the alias file, then
 * unwraps each .jsonp file into JSON and walks it category by category and control by control.
 * GetVariable searches varDefs by name, and EventTree reads the maps directly, so they hold data
 * only after LoadDefinitions has run with an existing folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AaoDcsBridge.DcsDefs
{
	public static class DcsVarDefinitions
	{
		/// <summary>
		/// Keyed first by aircraft name, taken from the .jsonp file name, then by category; each
		/// list holds that category's outputs in file order.
		/// </summary>
		public static Dictionary<string, Dictionary<string, List<DcsVariable>>> varDefs
			= new Dictionary<string, Dictionary<string, List<DcsVariable>>>();

		/// <summary>
		/// Uses the same two-level key as varDefs, but holds only inputs whose interface is
		/// set_state.
		/// </summary>
		public static Dictionary<string, Dictionary<string, List<DcsInput>>> eventDefs
			= new Dictionary<string, Dictionary<string, List<DcsInput>>>();

		/// <summary>
		/// Aircraft type aliases, loaded from AircraftAliases.json.
		/// </summary>
		public static Dictionary<string, List<string>> aircraftAliases
			= new Dictionary<string, List<string>>();

		public static void LoadDefinitions()
		{
			DirectoryInfo jsonDir = new DirectoryInfo(Definitions.Instance.DcsDocPath);

			if (jsonDir.Exists)
			{
                // Clearing first makes a repeated call replace the definitions rather than merge
                // into them.
                varDefs.Clear();
                eventDefs.Clear();
				aircraftAliases.Clear();

				// Aliases load before the jsonp files; if the alias file is missing,
				// aircraftAliases stays empty.
				LoadAliasFile(jsonDir.FullName);

				// Read each file in the DCS-BIOS doc/json folder
				foreach (FileInfo file in jsonDir.GetFiles("*.jsonp"))
				{
					// The file name without its extension becomes the aircraft key in both maps;
					// the key parsed out of the file text below is used only to build the JSON.
					String aircraftName = file.Name.Replace(".jsonp", "");

					String tmpFile = File.ReadAllText(file.FullName);
					// Strips the JSONP wrapper: the text up to and including the first '(' and a
					// ')' at the very end.
					tmpFile = Regex.Replace(tmpFile, "^.+?\\(|\\)$", "");

					// Find the index of the first closing square bracket
					int idx = tmpFile.IndexOf("]");
					// The key is the text before the first ']' minus its first 8 characters; the
					// body starts three characters after ']' and drops the last two. Example: in
					// 100 characters with ']' at index 20, the key is characters 8 to 19 and the
					// body is characters 23 to 97.
					String aircraftKey = tmpFile.Substring(0, idx);
					aircraftKey = aircraftKey.Substring(8);
					// Key and body are joined into a single-property object so JObject.Parse
					// accepts the text.
					tmpFile = "{" + aircraftKey + ":" + tmpFile.Substring(idx + 3, tmpFile.Length - idx - 3 - 2) + "}";
					JObject parsed = JObject.Parse(tmpFile);
					using (IEnumerator<JToken> aircraftKeys = parsed.Children().GetEnumerator())
					{
						while (aircraftKeys.MoveNext())
						{
							// Levels: the aircraft property's value object, its properties as
							// categories, their object values, and those objects' properties as
							// controls; each control's value holds identifier, inputs and outputs.
							foreach (JObject aircraftConfig in ((JProperty)aircraftKeys.Current).Children())
							{
								foreach (JProperty variables in aircraftConfig.Children())
								{
									String category = variables.Name;

									foreach (JObject oFunc in variables.Children())
									{
										foreach (JProperty oControl in oFunc.Children())
										{
											foreach (JToken varDeats in oControl.Children())
											{
												String vLabel = (string)varDeats["identifier"];

												JArray inputs = (JArray)varDeats["inputs"];

												foreach (JObject aInput in inputs.Children())
												{
													DcsInput dcsInput = new DcsInput();
													dcsInput.varname = vLabel;
													dcsInput.description = (string)aInput["description"];
													dcsInput.iinterface = (string)aInput["interface"];
													dcsInput.argument = (string)aInput["argument"];
													dcsInput.max_value = GetIntVal(aInput, "max_value");

													// Inputs with any other interface, or with none, are
													// read but not stored.
													if (dcsInput.iinterface != null &&
														dcsInput.iinterface.Equals("set_state"))
													{
														if (!eventDefs.TryGetValue(aircraftName, out var categories))
														{
															categories = new Dictionary<string, List<DcsInput>>();
															eventDefs.Add(aircraftName, categories);
														}

														if (!categories.TryGetValue(category, out var vars))
														{
															vars = new List<DcsInput>();
															categories.Add(category, vars);
														}

														if (!vars.Contains(dcsInput))
														{
															vars.Add(dcsInput);
														}
													}
												}

												JArray varDeatsOutputs = (JArray)varDeats["outputs"];

												foreach (JObject oOutput in varDeatsOutputs.Children())
												{
													UInt16 address;
													String address_identifier;
													String address_mask_identifier;
													String address_mask_shift_identifier;
													String description;
													UInt16 mask;
													UInt16 maxValue;
													UInt16 maxLength;
													UInt16 shiftBy;
													String type;

													// GetIntVal returns 0 for a missing field, so an
													// output without mask or shift_by gets 0 for that
													// value.
													address = GetIntVal(oOutput, "address");
													address_identifier = (string)oOutput["address_identifier"];
													address_mask_identifier = (string)oOutput["address_mask_identifier"];
													address_mask_shift_identifier = (string)oOutput["address_mask_shift_identifier"];
													description = (string)oOutput["description"];
													mask = GetIntVal(oOutput, "mask");
													maxValue = GetIntVal(oOutput, "max_value");
													maxLength = GetIntVal(oOutput, "max_length");
													shiftBy = GetIntVal(oOutput, "shift_by");
													type = (string)oOutput["type"];

													DcsVariable dcsVariable = new DcsVariable();
													dcsVariable.description = description;
													dcsVariable.maxValue = maxValue;
													dcsVariable.varname = address_identifier;
													// The name falls back in this order:
													// address_identifier, address_mask_shift_identifier,
													// address_mask_identifier, then the control
													// identifier; an empty string counts as missing.
													if (dcsVariable.varname == null || dcsVariable.varname.Length == 0)
													{
														dcsVariable.varname = address_mask_shift_identifier;
													}
													if (dcsVariable.varname == null || dcsVariable.varname.Length == 0)
													{
														dcsVariable.varname = address_mask_identifier;
													}
													if (dcsVariable.varname == null || dcsVariable.varname.Length == 0)
													{
														dcsVariable.varname = vLabel;
													}

													// Only type "string" marks a text output, with
													// max_length as its byte length; any other type is
													// read as a masked integer.
													if (type.Equals("string"))
													{
														dcsVariable.isString = true;
														dcsVariable.strLen = maxLength;
													}

													dcsVariable.address = address;
													dcsVariable.mask = mask;
													dcsVariable.shift = shiftBy;
													// Outputs are filed under the same aircraft and
													// category as the inputs, and each level is created
													// on first use.
													if (!varDefs.TryGetValue(aircraftName, out var categories))
													{
														categories = new Dictionary<string, List<DcsVariable>>();
														varDefs.Add(aircraftName, categories);
													}

													if (!categories.TryGetValue(category, out var vars))
													{
														vars = new List<DcsVariable>();
														categories.Add(category, vars);
													}

													if (!vars.Contains(dcsVariable))
													{
														vars.Add(dcsVariable);
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			else
			{
				// Reached only when the folder is missing; the maps keep whatever an earlier load
				// left in them.
				Definitions.Instance.logIt("DCS-BIOS <doc-assets> folder not found!");
				Definitions.Instance.logIt("Must be here: " + jsonDir.FullName);
			}
		}

		/// <summary>
		/// Expects a JSON object whose properties map an aircraft name to an array of names;
		/// EventTree looks up that aircraft name and shows only the file-name aircraft keys in the
		/// array.
		/// </summary>
		private static void LoadAliasFile(string docDir)
		{
			string aliasFile = System.IO.Path.Combine(docDir, "AircraftAliases.json");
			
			if (File.Exists(aliasFile))
			{
				string s_aliasFile = File.ReadAllText(aliasFile);

				JObject oAliases = JObject.Parse(s_aliasFile);

				foreach (JProperty aircrafts in oAliases.Children())
				{
					string aircraftName = aircrafts.Name;
					List<string> aircraftNameAliases = new List<string>();

					JArray jArrayAliases = (JArray)aircrafts.Value;

					foreach (JValue jAlias in jArrayAliases)
					{
						string alias = jAlias.Value.ToString();
						aircraftNameAliases.Add(alias);
					}

					aircraftAliases.Add(aircraftName, aircraftNameAliases);
				}
			}
		}

		/// <summary>
		/// Reads a numeric field as UInt16 through its text; a missing field gives 0, while text
		/// that is not a whole number from 0 to 65535 makes UInt16.Parse throw.
		/// </summary>
		private static UInt16 GetIntVal(JObject oPara, string name)
		{
			JToken jToken = oPara[name];
			if (jToken != null)
			{
				return UInt16.Parse(jToken.ToString());
			}

			return 0;
		}

		/// <summary>
		/// Linear search across every aircraft and category that returns the first output whose
		/// name matches exactly, or null when none does; a name present in two aircraft resolves to
		/// whichever one the loops reach first.
		/// </summary>
		public static DcsVariable GetVariable(string varId)
		{
			foreach (string aircraftName in varDefs.Keys)
			{
				Dictionary<string, List<DcsVariable>> map = varDefs[aircraftName];

				foreach (string category in map.Keys)
				{
					List<DcsVariable> set = map[category];

					foreach (DcsVariable curVar in set)
					{
						if (curVar.varname.Equals(varId))
						{
							return curVar;
						}
					}
				}
			}

			return null;
		}
	}
}
