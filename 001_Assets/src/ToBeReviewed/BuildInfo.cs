/*
 * BuildInfo is a ScriptableObject asset that stores version, build number, branch and commit as
 * strings, and LogString joins them with the API base URL into one multi-line text.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using EVRAFEN.Utilities;

namespace EVRAFEN.Build {
    public class BuildInfo : ScriptableObject {
        public string Version;
        public string BuildNumber;
        public string RepoBranch;
        public string RepoCommit;

        public string LogString() {
            return StringUtils.Multiline(
                "Version: " + Version,
                "Build number: " + BuildNumber,
                "API: " + ApiHandler.GetBaseURL(),
                "Branch: " + RepoBranch,
                "Commit: " + RepoCommit
            );
        }
    }
}
