/*
 * Model that carries one settable string property, Environment, with no defaults.
 */
namespace JoinWebUI.Models {
    using System;
    using System.ComponentModel.DataAnnotations;
    
    public class EnvironmentModel {
        public string Environment { get; set; }
    }
}
