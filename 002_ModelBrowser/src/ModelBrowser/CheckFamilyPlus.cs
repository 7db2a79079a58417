using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ModelBrowser
{
    /// <summary>
    /// Maps a family path to a FamilyStatus by posting to one of two server endpoints and matching
    /// marker strings in the reply.
    /// </summary>
    public static class CheckFamilyPlus
    {
      
        public static FamilyStatus Check(string familyPath)
        {
            // Authentication is checked first, so no request is sent without it.
            if (!FolderTree.IsAuthenticated())
            {
                return FamilyStatus.NoAuth; //No Auth
            }
            string username = FolderTree.GetFamilyOwner(familyPath);
            // A null owner takes the same branch as the model family owner.
            if (username == FolderTree.ModelFamilyOwner || username == null) //Set the model family as a Family Plus, but you need to upload it to guarantee its permanent
            {
                string officeType = FolderTree.GetOfficeType();
                string tags = string.Join(ModelBrowserStrings.Values.Separator(), NamingPolicy.AllowedNames()); //Join the allowed names of the family
                string familyplusurl = System.Uri.EscapeUriString(ModelBrowserStrings.Values.FamilyPlusUrl()); //get Auth status and do the request in the proper url
                dynamic body3 = new JObject();
                body3.family = App.ModelBrowser;
                body3.mode = FolderTree.Encode(officeType);
                body3.name = FolderTree.Encode(tags);

                ServerResponse r3 = FolderTree.Post(familyplusurl, body3);
                string response3 = r3.Read();
                // Markers are tested in this order and the first match wins, so a reply containing
                // several markers returns the earliest one; reordering the checks changes the
                // result.
                if (response3.Contains(FolderTree.ResponseFlag)) //Request failed, for some reason (Method not allowed, page not found or something else)
                {
                    return FamilyStatus.RequestFailed;
                }
                else if (response3.Contains(ModelBrowserStrings.Values.NotContributorMarker())) //User is not allowed to contribute models
                {
                    return FamilyStatus.NotContributor;
                }
                else if (response3.Contains(ModelBrowserStrings.Values.IllegalNameMarker())) //Model name is illegal
                {
                    return FamilyStatus.Rejected;
                }
                else if (response3.Contains(ModelBrowserStrings.Values.FileTooLargeMarker())) //Model is exceeding file size cap
                {
                    return FamilyStatus.FileTooLarge;
                }
                else if(response3.Contains(ModelBrowserStrings.Values.FreeModelMarker())) //Free model
                {
                    return FamilyStatus.Free;
                }
                else //Request went through, display model (either using a window or toggling the visibility of the control)
                {
                    // Any reply that matches none of the markers ends here.
                    return FamilyStatus.ConnectionError;
                }
            }
            else //It's a Family Family
            {
                string familypost = System.Uri.EscapeUriString(ModelBrowserStrings.Values.FamilyCheckUrl()); //get Auth status and send username, family path and token for checking
                dynamic body2 = new JObject();
                body2.username = username;
                body2.path = familyPath;
                body2.token = App.Token;

                ServerResponse r2 = FolderTree.Post(familypost, body2);
                string response2 = r2.Read(); //Remove JSON enclosing characters
                // Exact equality rather than Contains, so only a reply that is the flag and
                // nothing else takes this branch.
                if (response2 == FolderTree.ResponseFlag) //If it's a Family Family we update its status and return that its okay, it can be accessed without paying, regardless of size or filename
                {
                    // The header key, pending refresh and owner are all set before SaveHeader, so
                    // the saved header includes the new key.
                    FolderTree.WriteHeader(username, ModelBrowserStrings.Values.ModelFamilyKey(), ModelBrowserStrings.Values.ModelFamilyValue()); //This adds the model as a Model Family file to the family header
                    App.PendingRefresh = true;
                    App.FamilyOwner = username;
                    FolderTree.SaveHeader();



                    return FamilyStatus.Free; //Free
                }

                else // It's not a Family Family, so it needs to be checked
                {
                    // Checked before the marker tests, so an empty reply never reaches
                    // JObject.Parse.
                    if (response2.Length < 1) //Response is empty
                    {
                        return FamilyStatus.ConnectionError; //Request failed for some reason, will open a window informing you that there was a connection error so it can be accessed without paying but advise the user to check for the tool's updates
                    }

                    else if (response2.Contains(ModelBrowserStrings.Values.NoBalanceMarker())) //Username exists but Balance=0 or Username doesn't exist
                    {
                        return FamilyStatus.NoBalance;
                    }
                    else if (response2.Contains(ModelBrowserStrings.Values.WrongUsernameMarker())) //Username is wrong
                    {
                        return FamilyStatus.WrongUsername;
                    }

                    else if (response2.Contains(ModelBrowserStrings.Values.JsonErrorMarker())) //converting to json failed for some reason, potentially because the string is empty
                    {
                        return FamilyStatus.ConnectionError;
                    }



                    else
                    {
                        // Every key read below must be present: a missing key throws
                        // KeyNotFoundException and a non-numeric balance makes int.Parse throw,
                        // and neither is caught here.
                        var jResults2 = JObject.Parse(response2);
                        var values2 = jResults2.ToObject<Dictionary<string, string>>();
                        string productCategory = values2[ModelBrowserStrings.Values.ProductCategoryKey()];
                        int MaxBalance = int.Parse(values2[ModelBrowserStrings.Values.MaxBalanceKey()]);
                        int CurrentBalance = int.Parse(values2[ModelBrowserStrings.Values.CurrentBalanceKey()]);
                        string OfficeType = ModelBrowserStrings.Values.Blank();
                        // Validity is false when the lower-cased value contains the invalid
                        // marker.
                        bool Validity = !values2[ModelBrowserStrings.Values.ValidityKey()].ToLower().Contains(ModelBrowserStrings.Values.InvalidValue());
                        string filename = values2[ModelBrowserStrings.Values.FilenameKey()];
                        
                        //Office
                        if (CurrentBalance >=  MaxBalance) //For offices we check if balance is enough to withdraw something
                        {
                            if (productCategory == ModelBrowserStrings.Values.OfficeCategory())
                            {
                                
                                return FamilyStatus.LimitReached;
                            }
                            else if (productCategory == ModelBrowserStrings.Values.NamingCategory() && Validity)
                            {
                                if (filename != null)
                                {
                                    if (!String_Comparison(filename))
                                    {
                                        return FamilyStatus.NamingPolicyBroken;
                                    }
                                }
                            }
                            


                        }
                        if (productCategory==ModelBrowserStrings.Values.OfficeCategory())
                        {
                            OfficeType = values2[ModelBrowserStrings.Values.OfficeTypeKey()];
                            if (OfficeType == null)
                            {
                                return FamilyStatus.ConnectionError;
                            }
                            // The office type must equal the local one or be the any value,
                            // compared case-insensitively.
                            if (!(OfficeType == FolderTree.GetOfficeType() || OfficeType.ToLower() == ModelBrowserStrings.Values.AnyValue()))
                            {
                                return FamilyStatus.WrongOffice;
                            }
                        }
                        else if(productCategory == ModelBrowserStrings.Values.NamingCategory())
                        {
                            if (filename == null)
                            {
                                return FamilyStatus.ConnectionError;
                            }
                            if (!String_Comparison(filename))
                            {
                                return FamilyStatus.InvalidFilename;
                            }
                        }
                        
                        // OfficeType is still blank for categories other than office. Only a
                        // successful insert yields Free.
                        var insertfamilypayment = FolderTree.InsertFamilyPayment(false, username, productCategory, OfficeType, CurrentBalance);
                        if (insertfamilypayment) return FamilyStatus.Free; //Free
                        else return FamilyStatus.Rejected; //Request failed as it had specified conditions, also advising the user that the tool is experimental as this shouldn't happen
                    }
                }
            }
            
            

        }
        /// <summary>
        /// Returns true when the filename is the any value or contains at least 60% of the allowed
        /// names as space-separated words. With 5 allowed names, 3 matches give 0.6 and pass, while
        /// 2 give 0.4 and fail. Intersect drops duplicates, so a repeated word counts once, and
        /// words must match case exactly.
        /// </summary>
        public static bool String_Comparison(string filename) {
            if(filename.ToLower() == ModelBrowserStrings.Values.AnyValue())
            {
                return true;
            }
            List<string> groups = filename.Split(' ').ToList();
            List<string> allowednames = NamingPolicy.AllowedNames();
            List<string> intersection = groups.Intersect(allowednames).ToList();
            // With no allowed names this is 0/0, which is NaN; NaN < 0.6 is false, so the method
            // returns true.
            if (Convert.ToDouble(intersection.Count) / allowednames.Count < 0.6)
            {
                // On failure App.Filename is set to the joined allowed names.
                ModelBrowser.App.Filename = string.Join(ModelBrowserStrings.Values.Separator(), allowednames);
                
               
                return false;
            }
            return true;
        }
    }
}
